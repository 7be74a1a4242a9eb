using System;
using System.Collections.Generic;
using System.Linq;

namespace PririNor.Extensions
{
	internal static class StringExtensions
	{
		/// <summary>
		/// Determines if a formula is valid. By checking correct matching use of parentheses, brackets, and quotes
		/// </summary>
		/// <param name="formula"></param>
		/// <returns></returns>
		public static bool IsValidFormula(this string formula)
		{
			if (formula == null) { throw new ArgumentNullException(nameof(formula)); }

			char? previousCharacter = null;
			bool inQuote = false;

			//Track references to opening brackets parentheses using a stack.
			//This is an efficent way to verify that each closing parentheses has a corresponding opening parentheses.
			//The top of the stack is the most recent openen parentheses,
			//so when a close parentheses arrives, it's corresponding opening parantheses should be at the top of the stack
			Stack<char> openingParanthesesStack = new Stack<char>();

			for (int i = 0; i < formula.Length; i++)
			{
				char currentChar = formula[i];

				if (currentChar == '"')
				{
					if (inQuote)
					{
						//The user is already in a quote, two quotes within the quote is either an Excel style escape character, or the end of a string.
						//Look ahead to find out which.
						if (i + 1 < formula.Length && formula[i + 1] == '"')
						{
							i++;    //Skip the next character.
						}
						else
						{
							inQuote = false;    //This is the end of the quote. User isn't in a quote anymore.
						}
					}
					else
					{
						inQuote = true;     //Started a quote.
					}
				}
				else if (!inQuote)      //If user is in a quote, their syntax can be anything. Don't need to worry about it.
				{
					//Paren matching.
					switch (currentChar)
					{
						//Brackets around sheet names.
						case '[' when previousCharacter != '\'':
							openingParanthesesStack.Push(currentChar);
							break;

						//Opening parens.
						case '(' when openingParanthesesStack.Count == 0 || openingParanthesesStack.Peek() != '[':
							openingParanthesesStack.Push(currentChar);
							break;

						//Closing brackets
						case ']' when previousCharacter != '\'':
							if (openingParanthesesStack.Count == 0)
							{
								return false;   //We hit a closing ']', but we didn't have a paired '[', invalid formula.
							}

							if (openingParanthesesStack.Pop() != '[')
							{
								return false;   //We hit a closing ']', but the most recent open paren wasn't a '[', invalid formula.
							}
							break;

						//Closing paren.
						case ')':
							//This is now the last closing paren, check the last opening one.
							if (openingParanthesesStack.Count == 0)
							{
								return false;   //We hit a closing paren, but we didn't have a paired opening paren, invalid formula.
							}

							// Pairs with the skipped push above: a ')' inside brackets is ignored
							// and does not pop the '['.
							if (openingParanthesesStack.Peek() == '[')
							{
								break;   //Parentheses inside brackets aren't tracked.
							}

							//This is a normal ")" with a paired normal "("
							if (openingParanthesesStack.Pop() != '(')
							{
								return false;   //Don't believe we should ever hit this.
							}
							break;
					}

					previousCharacter = currentChar;
				}
			}

			//Since this is a stack, a properly formatted query should end with an empty stack.
			//Typically nothing else would be on there, but if so -- invalid formula.
			return openingParanthesesStack.Any() == false;
		}
	}
}
