using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GartaDex;

namespace Telrirex.Functions
{
    /// <summary>
    /// Helper class for building and parsing of Excel functions between the normalized form used at
    ///    the app layer and the form used at the database layer
    /// </summary>
    internal class FunctionBuilder
    {
        // ReSharper disable once InconsistentNaming
        private string FunctionName { get; set; }

        /// <summary>
        /// Holds string arguments and boxed int reference IDs in call order; AddArguments tells
        /// them apart by runtime type.
        /// </summary>
        private List<object> Arguments { get; set; }

        private string Prefix { get; set; }

        public FunctionBuilder(string functionName)
        {
            // An empty name is rejected too, still as ArgumentNullException.
            if (string.IsNullOrEmpty(functionName))
            {
                throw new ArgumentNullException(nameof(functionName));
            }

            FunctionName = functionName;
            Arguments = new List<object>();
        }

        /// <summary>
        /// Add a string argument to the function
        /// </summary>
        /// <param name="argument">String argument</param>
        public void AddArgument(string argument)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(nameof(argument));
            }

            Arguments.Add(argument);
        }

        /// <summary>
        /// Add a reference ID as an argument
        /// </summary>
        /// <param name="id">Reference ID</param>
        public void AddReference(int id)
        {
            Arguments.Add(id);
        }

        /// <summary>
        /// Get a list of the reference IDs used within the function
        /// </summary>
        /// <returns>List of reference IDs</returns>
        public int[] GetReferenceIds()
        {
            // IDs come back in the order they were added, which matches the placeholder numbering
            // written by AddArguments. Strings shaped like "{n}" are not included.
            return Arguments.OfType<int>().ToArray();
        }

        /// <summary>
        /// Prepend a string argument on the normalized function (will be treated as a string, even if it
        ///    was not quoted)
        /// </summary>
        /// <param name="value">String argument</param>
        public void Prepend(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Each call replaces the previous prefix; only one is kept.
            Prefix = value;
        }

        public bool Contains(string argument, int startIndex)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(nameof(argument));
            }

            // A startIndex at or past the end returns false, and a negative one makes the indexer
            // throw. References compare by their ToString form, so "5" can match reference 5.
            if (startIndex < Arguments.Count)
            {
                for (var i = startIndex; i < Arguments.Count; i++)
                {
                    if (argument.IsEquivalentTo(Arguments[i].ToString()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void AddArguments(StringBuilder formula)
        {
            var id = 0;
            foreach (var arg in Arguments)
            {
                if (arg is int i)
                {
                    // Placeholders are numbered by position among references, not by ID value:
                    // references 42 then 7 are written as {0} and {1}.
                    formula.Append("{" + id + "}");
                    ++id;
                }
                else
                {
                    var v = arg.ToString();

                    // An empty string writes nothing but still gets its comma, leaving an empty
                    // argument slot.
                    if (!string.IsNullOrEmpty(v))
                    {
                        // Brace-wrapped strings pass through unquoted and are not counted by id or
                        // by GetReferenceIds.
                        if (v!.StartsWith("{") && v.EndsWith("}"))
                        {
                            // Reference ID
                            formula.Append(v);
                        }
                        else
                        {
                            formula.Append(v!.Quote("\""));
                        }
                    }
                }

                // Every argument gets a trailing comma; ToString removes the last one.
                formula.Append(",");
            }
        }

        private void AddPrefix(StringBuilder formula)
        {
            if (!string.IsNullOrEmpty(Prefix))
            {
                // The prefix goes ahead of the function name, quoted and joined with &.
                formula.Append(Prefix.Quote("\""));
                formula.Append("&");
            }
        }

        public override string ToString()
        {
            var formula = new StringBuilder("=");
            AddPrefix(formula);
            formula.Append(FunctionName);
            formula.Append("(");
            AddArguments(formula);

            // With no arguments the last character is "(", so nothing is removed and the result is
            // =NAME().
            if (formula[formula.Length - 1].ToString() == ",")
            {
                formula.Remove(formula.Length - 1, 1);
            }

            formula.Append(")");
            return formula.ToString();
        }
    }
}
