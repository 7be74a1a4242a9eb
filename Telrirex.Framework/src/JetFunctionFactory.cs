/*
 * Turns a Jet function name, given as a string or as a JetFunctionNames value, and its argument
 * array into a concrete JetFunction subclass. String names are parsed into the enum first, and the
 * enum overload then switches on it. For NL and NP it also checks the "what" value taken from the
 * arguments, which can swap one kind for the other. For GL the subclass depends on the budget
 * "what" pattern and then on the data source named in the arguments. The instance wrappers let
 * callers reach the static factory through IJetFunctionFactory by way of the Instance singleton.
 */
using Telrirex.Data;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using System;

namespace Telrirex.Framework
{
    internal class JetFunctionFactory : IJetFunctionFactory
    {
        #region Instance Support
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static JetFunctionFactory myJetFormulas;

        /// <summary>
        /// Gets the JetFunctionFactory instance.
        /// </summary>
        public static JetFunctionFactory Instance
        {
            get { return myJetFormulas ?? (myJetFormulas = new JetFunctionFactory()); }
        }

        #endregion

        /// <summary>
        /// Forwards to the static overload so the factory can be used through the
        /// IJetFunctionFactory interface.
        /// </summary>
        public JetFunction CreateFunctionWrapper(string name, object[] args)
        {
            return CreateFunction(name, args);
        }

        public JetFunction CreateFunctionWrapper(JetFunctionNames functionName, object[] args)
        {
            return CreateFunction(functionName, args);
        }

        /// <summary>
        /// Create a JetFunction based on the name of the function.
        /// </summary>
        /// <param name="name">Jet function name</param>
        /// <param name="args">Jet function Arguments</param>
        /// <returns></returns>
        public static JetFunction CreateFunction(string name, object[] args)
        {
            // Unknown or null names throw from ParseFunctionName before any function object is
            // built.
            return CreateFunction(ParseFunctionName(name), args);
        }

        /// <summary>
        /// Create the JetFunction based on the name of the function.
        /// </summary>
        /// <param name="functionName">Jet function name</param>
        /// <param name="args">Jet function Arguments</param>
        /// <returns></returns>
        public static JetFunction CreateFunction(JetFunctionNames functionName, object[] args)
        {
            // Read once here for the NL and NP cases; the GL path reads it again inside
            // CreateGLFunction.
            string what = JetFunction.GetWhatValue(args);

            switch (functionName)
            {
                case JetFunctionNames.NL:
                    // An NL call whose what is Eval or Slicer is rejected outright instead of
                    // being redirected to NP.
                    if (JetTags.AreEqual(what, "Eval") || JetTags.AreEqual(what, "Slicer"))
                    {
                        throw new BelroTiaException(string.Format(StringResources.NLWhatUnsupportedMessage, what, "NL", "NP"));
                    }

                    var npFunctionInfo = new NPFunctionInfo();

                    // An NL call whose what is one of NP's accepted what arguments is built as an
                    // NPFunction, and any other what gives an NLFunction; the cast gives both
                    // branches of the conditional a common type.
                    return npFunctionInfo.WhatArguments.Contains(what) ? new NPFunction(args) : new NLFunction(args) as JetFunction;
                case JetFunctionNames.NF:
                    return new NFFunction(args);

                case JetFunctionNames.NP:
                    // This is the reverse of the NL case: an NP call asking for Caption is built
                    // as an NLFunction.
                    return JetTags.AreEqual(what, "Caption") ? new NLFunction(args) : new NPFunction(args) as JetFunction;

                case JetFunctionNames.GL:
                    return CreateGLFunction(args);

                default:
                    // Enum values without a case return null rather than throwing, so callers must
                    // handle a null result.
                    return null;
            }
        }

        /// <summary>
        /// Build the JetFunctionNames enum from a string
        /// </summary>
        /// <param name="name">The Jet formula name</param>
        private static JetFunctionNames ParseFunctionName(string name)
        {
            if (name == null) throw new ArgumentNullException("name");

            try
            {
                return EnumUtility.GetValueFromName<JetFunctionNames>(name);
            }
            catch (ArgumentException)
            {
                // Replaces the parser's exception with one that names the rejected function, and
                // drops the original as the inner exception.
                throw new ArgumentException("Function " + name + " is not a recognized Jet function.");
            }
        }

        private static JetFunction CreateGLFunction(object[] args)
        {
            // A budget-style what yields BudgetGLFunction before any data source is looked up, so
            // the source settings are ignored for budgets.
            if (JetTags.AreEqual(JetFunction.GetWhatValue(args), "{0}Budget", "Jet"))
            {
                return new BudgetGLFunction(args);
            }

            string dataSourceName = JetFunction.GetArgString((int)GLForDimArguments.DataSource, args);

            if (string.IsNullOrEmpty(dataSourceName))
            {
                // If the data source argument is empty, the dimension name argument is used as the
                // source name.
                dataSourceName = JetFunction.GetArgString((int)GLForDimArguments.DimensionName, args);
            }

            // A missing name or one not in the settings falls back to the default source; for
            // example, a name that isn't registered resolves to DataSources.Default.
            var dataSourceInfo = string.IsNullOrEmpty(dataSourceName) || !JetDataSourceSettings.DataSources.Exists(dataSourceName) ?
                JetDataSourceSettings.DataSources.Default : JetDataSourceSettings.DataSources[dataSourceName];

            // NAV and Business Central sources share the NavGLFunction implementation.
            if (dataSourceInfo.IsNavDataSource || dataSourceInfo.IsBusinessCentralDataSource)
            {
                return new NavGLFunction(args);
            }

            if (dataSourceInfo.IsGpDataSource)
            {
                return new GpGLFunction(args);
            }

            // Any other source type throws, and the message names the type as Cube, Warehouse, or
            // the universal caption for everything else.
            var dataSourceCaption = dataSourceInfo.Type == DataSourceType.Cube ? StringResources.CubeCaption :
                (dataSourceInfo.Type == DataSourceType.Warehouse ? StringResources.NewDataSourceTypeWarehouseCaption :
                StringResources.UniversalCaption);

            throw new BelroTiaException(string.Format(StringResources.GLNotSupportedMessage, dataSourceCaption));
        }
    }
}
