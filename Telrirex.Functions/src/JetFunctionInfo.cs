using Telrirex.Services.Shared;

namespace Telrirex.Functions
{
    /// <summary>
    /// Contains the information specific to a JET function such as the name, arguments, and description.
    /// </summary>
    internal abstract class JetFunctionInfo
    {
        #region Properties  

        /// <summary>
        /// Identifies the function this description belongs to.
        /// </summary>
        public JetFunctionNames Name { get; protected set; }

        public string Description { get; protected set; }

        /// <summary>
        /// The keywords accepted in the What argument, with their caption.
        /// </summary>
        public JetFunctionKeywordCollection WhatArguments { get; protected set; }

        #endregion
    }
}
