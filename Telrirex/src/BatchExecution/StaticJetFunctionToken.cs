using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telrirex.Functions;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Parses the Jet Funciton tokens that are passed in from the query.  If all the Jet function tokens
    /// are successfully converted into actual jet functions then the entire
    /// query is run in a static state.
    /// </summary>
    internal class StaticJetFunctionToken
    {
        #region Fields
        
        private Collection<FunctionArgument> myArguments;
        
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; } 

        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index { get; } 

        /// <summary>
        /// If this is an array then only the first item is actually stored in arguments and 
        /// the rest will be ignored.  Array formula are not currently supported and these 
        /// functions won't be statically cached.
        /// </summary>
        public Collection<FunctionArgument> Arguments { get { return myArguments ?? (myArguments = new Collection<FunctionArgument>()); } }

        #endregion Properties

        /// <summary>
        /// index is the number of this call's placeholder in the parent formula, for example 1 for
        /// "{1}".
        /// </summary>
        public StaticJetFunctionToken(string name, int index)
        {
            Name = name;
            Index = index;
        }

        #region Methods

        /// <summary>
        /// Tries to create an <see cref="JetFunction"/> based on the <c>cellKey</c> of the current position.  If the actual
        /// query results came from a different nl formula then the tokens need to have the proper values inserted so that
        /// the function is created correctly.
        /// </summary>
        /// <param name="functionCell"></param>
        /// <param name="function"></param>
        /// <returns></returns>
        public bool TryCreateFunction(CellKey functionCell, out JetFunction function)
        {
            // Arguments are resolved against functionCell and written back into Value, so each
            // call overwrites the values left by the previous cell. Any exception from resolving
            // or from JetFunctionFactory is logged and reported as false.
            function = null;
            try
            {
                List<object> args = new List<object>();
                foreach (FunctionArgument argument in Arguments)
                {
                    //All the replications must be run individually so either the columns OR the rows will be arrays
                    //we need to resolve any columns that are arrays at this point.
                    ResolveArgument(argument, functionCell);
                    args.Add(GetArgumentValue(argument));
                }

                function = JetFunctionFactory.CreateFunction(Name , args.ToArray());
            }
            catch (System.Exception ex)
            {
                JetLogger.Instance.Log(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty argument passes through as null, so argument positions are kept for
        /// JetFunctionFactory.
        /// </summary>
        private object GetArgumentValue(FunctionArgument argument)
        {
            if (argument == null)
            {
                return null;
            }

            // An escaped reference passes its resolved value with "@@" prepended, so a cell
            // holding X becomes "@@X".
            if (argument.StartReference?.AreSpecialCharactersEscaped == true)
            {
                return "@@" + argument.Value.ExtractString();
            }

            return argument.Value;
        }

        private void ResolveArgument(FunctionArgument argument, CellKey functionCell)
        {
            if (StaticFunctionToken.TryGetResolvedValue(argument, functionCell, out object value))
            {
                argument.Value = value;
            }
        }

        #endregion Methods

        #region Object Implementation

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            StaticJetFunctionToken otherToken = (StaticJetFunctionToken)obj;
            if (Name != otherToken.Name)
            {
                return false;
            }

            if (Index != otherToken.Index)
            {
                return false;
            }

            if (Arguments.Count != otherToken.Arguments.Count)
            {
                return false;
            }

            for (int i = 0; i < Arguments.Count; i++)
            {
                // Empty arguments must sit at the same positions in both tokens.
                if ((Arguments[i] == null) ^ (otherToken.Arguments[i] == null))
                {
                    return false;
                }

                if (Arguments[i] != null && !Arguments[i].Equals(otherToken.Arguments[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="StaticJetFunctionToken"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // A plain sum of the parts, so tokens that are equal always hash alike.
            int result = Name.GetHashCode() + Index;
            foreach (FunctionArgument arg in Arguments)
            {
                result += arg != null ? arg.GetHashCode() : 0;
            }

            return result;
        }

        #endregion Object Implementation
    }
}
