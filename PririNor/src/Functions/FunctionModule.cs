/*
 * Registers the NL, NF, NP and GL functions under several names, plus its own implementations of
 * some Excel functions, in the module's function table. The parameterless constructor adds the
 * plain and _xll. names and the Excel functions. The constructor that takes an add-in id runs it
 * first and then adds the bracket-qualified names, so one module holds all three sets.
 */
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.Excel.Operators;
using OfficeOpenXml.FormulaParsing.Excel.Functions.RefAndLookup;
using System;
using OfficeOpenXml.FormulaParsing.Excel.Functions.Logical;
using OfficeOpenXml.FormulaParsing.Excel.Functions.Math;
using OfficeOpenXml.FormulaParsing.Excel.Functions.DateTime;
using OfficeOpenXml.FormulaParsing.Excel.Functions.Text;
using System.Diagnostics.CodeAnalysis;
using PririNor.Functions.ExcelFunctions;

namespace PririNor.Functions
{
    [SuppressMessage("Minor Code Smell", "S1186:Methods should not be empty", Justification = "not sure what this is about, but didn't add it")]
    internal class FunctionModule : FunctionsModule
    {
        const string GetPivotData = "GETPIVOTDATA";
        /// <summary>
        /// Stays null when the parameterless constructor is used, since only the id constructor
        /// assigns it.
        /// </summary>
        string JetAddinId { get; set; }
        /// <summary>
        /// A single instance, created with the module and registered only under the GETPIVOTDATA
        /// name.
        /// </summary>
        PririNor.Functions.ExcelFunctions.EmptyFunction EmptyFunction { get; } = new PririNor.Functions.ExcelFunctions.EmptyFunction();

        public FunctionModule() 
        {
            // Each name gets its own instance. The plain, _xll. and add-in-qualified names all
            // point to the same four functions.
            this.Functions.Add("NL", new NL());
            this.Functions.Add("NF", new NF());
            this.Functions.Add("NP", new NP());
            this.Functions.Add("GL", new GL());

            this.Functions.Add("_xll.NL", new NL());
            this.Functions.Add("_xll.NF", new NF());
            this.Functions.Add("_xll.NP", new NP());
            this.Functions.Add("_xll.GL", new GL());

            LoadExcelFunctions();
        }
        /// <summary>
        /// Because of the this() chain, the plain, _xll. and Excel names are already registered
        /// when the id check runs. A null or empty id therefore throws after those are added, but
        /// before any qualified name is.
        /// </summary>
        public FunctionModule(string jetAddinId)
            : this()
        {
            // The add-in id is needed to build the qualified names [id]!NL and the rest.
            if (string.IsNullOrEmpty(jetAddinId)) { throw new ArgumentNullException("JetAddinId"); }
            this.JetAddinId = jetAddinId;
            // For an id of abc, the names are [abc]!NL, [abc]!NF, [abc]!NP and [abc]!GL.
            this.Functions.Add($"[{this.JetAddinId}]!NL", new NL());
            this.Functions.Add($"[{this.JetAddinId}]!NF", new NF());
            this.Functions.Add($"[{this.JetAddinId}]!NP", new NP());
            this.Functions.Add($"[{this.JetAddinId}]!GL", new GL());
        }

        void LoadExcelFunctions()
        {
            this.Functions.Add("TEXT", new PririNor.Functions.ExcelFunctions.TextFunction());
            this.Functions.Add("DATEVALUE", new DateValueFunction());
            this.Functions.Add("NETWORKDAYS", new NetWorkdaysFunction());
            this.Functions.Add("DAYS", new DaysFunction());
            this.Functions.Add("NUMBERVALUE", new NumberValueFunction());


            // GETPIVOTDATA is mapped to EmptyFunction.
            Functions.Add(GetPivotData, EmptyFunction);
            Functions.Add("COUNTIF", new CountIf());
        }

    }
}
