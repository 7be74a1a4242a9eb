namespace Telrirex.BatchExecution
{
	using Telrirex.Functions;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using GartaDex;

	/// <summary>
	/// Represents a processed function token, which is a metaprimitive or primitive since they have
	/// no dependent tokens.
	/// </summary>
	internal class StaticJetFunctionToken
	{
		/// <summary>
		/// The jet arguments.
		/// </summary>
		private Collection<FunctionArgument> myArguments;

		private readonly IJetFunctionFactory myJetFunctionFactory;

		/// <summary>
		/// Gets the function name.
		/// </summary>
		/// <value>The function name.</value>
		public string Name
		{
			get;
		}

		/// <summary>
		/// Gets the function index.
		/// </summary>
		/// <value>The function index.</value>
		public int Index
		{
			get;
		}

		/// <summary>
		/// Gets the jet function's arguments.
		/// </summary>
		/// <value>The arguments.</value>
		public Collection<FunctionArgument> Arguments => myArguments ?? (myArguments = new Collection<FunctionArgument>());

		/// <summary>
		/// Initializes a new instance of the <see cref="StaticJetFunctionToken" /> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="index">The function index.</param>
		/// <param name="jetFunctionFactory">The jet function factory.</param>
		public StaticJetFunctionToken(string name, int index, IJetFunctionFactory jetFunctionFactory)
		{
			Name = name;
			Index = index;
			myJetFunctionFactory = jetFunctionFactory ?? throw new ArgumentNullException(nameof(jetFunctionFactory));
		}

		/// <summary>
		/// Tries the create function.
		/// </summary>
		/// <param name="functionCell">The function cell.</param>
		/// <param name="function">The function.</param>
		/// <returns><c>true</c> if succeeded, <c>false</c> otherwise</returns>
		public bool TryCreateFunction(CellKey functionCell, out JetFunction function)
		{
			function = null;
			try
			{
				var parameters = new List<object>();
				foreach (var argument in Arguments)
				{
					// Each argument is resolved against the calling cell before its value is read,
					// and the resolved value is written back onto the argument, so the stored
					// arguments change.
					ResolveArgument(argument, functionCell);
					parameters.Add(GetArgumentValue(argument));
				}

				function = myJetFunctionFactory.CreateFunctionWrapper(Name, parameters.ToArray());
			}
			catch (Exception exception)
			{
				JetLogger.Instance.Log(exception);
				return false;
			}

			return true;
		}

		/// <summary>Gets the argument value.</summary>
		/// <param name="argument">The argument.</param>
		/// <returns>The argument value if argument is not null, otherwise null</returns>
		private object GetArgumentValue(FunctionArgument argument)
		{
			if (argument == null)
			{
				return null;
			}
			// A null start reference counts as not escaped, so the value is returned unchanged.
			if (!(argument.StartReference?.AreSpecialCharactersEscaped ?? false))
			{
				return argument.Value;
			}
			// Escaped arguments are passed on as text with an "@@" prefix instead of their raw
			// value; the prefix is applied only when the start reference reports escaped special
			// characters.
			return "@@" + argument.Value.ExtractString();
		}

		/// <summary>Resolves the function argument.</summary>
		/// <param name="argument">The argument to resolve.</param>
		/// <param name="functionCell">The function cell.</param>
		private void ResolveArgument(FunctionArgument argument, CellKey functionCell)
		{
			var value = default(object);
			if (StaticFunctionToken.TryGetResolvedValue(argument, functionCell, out value))
			{
				argument.Value = value;
			}
		}

		/// <summary>
		/// Checks if the token is equal to another token
		/// </summary>
		/// <param name="obj">Another token.</param>
		/// <returns>True if they are equal, false otherwise</returns>
		public override bool Equals(object obj)
		{
			// An exact type match is required, so a derived token never equals a base token.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			var token = (StaticJetFunctionToken)obj;
			if (Name != token.Name)
			{
				return false;
			}
			if (Index != token.Index)
			{
				return false;
			}
			if (Arguments.Count != token.Arguments.Count)
			{
				return false;
			}
			for (int index = 0; index < Arguments.Count; index++)
			{
				// The arguments differ when exactly one of the pair is null; two nulls count as
				// equal.
				if ((Arguments[index] == null) ^ (token.Arguments[index] == null))
				{
					return false;
				}
				if (Arguments[index] != null && !Arguments[index].Equals(token.Arguments[index]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// We base the hashcode on the name and index of the function and its arguments.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// Name must not be null here, although the constructor accepts a null name.
			var hash = Name.GetHashCode() + Index;
			foreach (var item in Arguments)
			{
				// Addition makes the hash independent of argument order; Equals still compares
				// position by position, and equal tokens always get equal hashes.
				hash = hash + (item != null ? item.GetHashCode() : 0);
			}
			return hash;
		}
	}
}
