/*
 * Gives the engine its EPPlus helpers. A small reflection layer finds EPPlus types, constructors,
 * methods and properties of any visibility, walking base classes for properties and unwrapping
 * exceptions from invoked methods. The calculation helpers use that layer to drive EPPlus's
 * internal dependency chain and formula parser directly. The range helpers shift addresses,
 * resolve names and write formulas, and the pivot helpers group pivot tables by cache and read
 * cache fields from XML. The value helpers turn cell values into numbers or dates, reporting Excel
 * error types. Everything is static and holds no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using GartaDex;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Exceptions;
using OfficeOpenXml.FormulaParsing.LexicalAnalysis;
using OfficeOpenXml.Table.PivotTable;

namespace PririNor.EPPlus
{
    /// <summary>
    /// The engine's access to EPPlus: calculation helpers, range copies and the EPPlus members it
    /// reaches by reflection (EPPlus keeps the parser, the data provider and the XML helpers
    /// internal).
    /// </summary>
    internal static class EPPlusUtility
    {
        /// <summary>
        /// Covers public and non-public, instance and static members, so one lookup reaches EPPlus
        /// internals whatever their visibility; every reflection call below uses it.
        /// </summary>
        private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        #region Reflection

        /// <summary>
        /// Looks the type up by full name in the assembly that defines ExcelPackage; throwOnError
        /// is true, so a misspelt type name throws TypeLoadException instead of returning null.
        /// </summary>
        public static Type GetTypeForEPPlusInternalClass(string fullName)
        {
            return typeof(ExcelPackage).Assembly.GetType(fullName, true);
        }

        public static object CreateInstance(string fullName, params object[] arguments)
        {
            // AnyMember lets Activator pick a non-public constructor, chosen by the runtime types
            // of the arguments.
            return Activator.CreateInstance(GetTypeForEPPlusInternalClass(fullName), AnyMember, null, arguments, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null target calls a static method, or an instance method on a new instance of the
        /// type (CompileResultFactory.Create is an instance method). Without parameter types the
        /// method is found by name and argument count.
        /// </summary>
        public static object InvokeMethod(Type type, object target, string name, object[] arguments, Type[] parameterTypes)
        {
            // A null argument list becomes an empty one so the count match and Invoke both get a
            // real array; a parameterless method is then found by count 0.
            arguments = arguments ?? new object[0];
            // With parameterTypes (Type.EmptyTypes for the parameterless overload) the exact
            // signature is required; without them the first method GetMethods returns with that
            // name and argument count wins, so overloads of equal length need explicit types.
            MethodInfo method = parameterTypes != null
                ? type.GetMethod(name, AnyMember, null, parameterTypes, null)
                : type.GetMethods(AnyMember).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arguments.Length);
            if (method == null)
                throw new MissingMethodException(type.FullName, name);

            // An instance made here through the non-public default constructor serves this one
            // call and is not kept.
            if (target == null && !method.IsStatic)
                target = Activator.CreateInstance(type, true);

            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                // Rethrowing the inner exception lets callers catch EPPlus's own exception types
                // rather than the reflection wrapper.
                throw ex.InnerException;
            }
        }

        public static object GetProperty(Type type, object target, string name)
        {
            // Each class is searched with DeclaredOnly, from the given type up to object: a
            // private property of a base class is not found by a lookup on the derived type, and
            // the most derived declaration wins when a name is redeclared.
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, AnyMember | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(target, null);
            }

            throw new MissingMemberException(type.FullName, name);
        }

        public static void SetProperty(Type type, object target, string name, object value)
        {
            // Same base-class walk as GetProperty; the value is written through the first
            // declaring class found, most derived first.
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, AnyMember | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    property.SetValue(target, value, null);
                    return;
                }
            }

            throw new MissingMemberException(type.FullName, name);
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Calculates a formula on the worksheet as EPPlus does for Calculate(formula): the cells
        /// it depends on are calculated first. With a row and column the formula is evaluated as
        /// if it stood in that cell. An error comes back as an ExcelErrorValueException object.
        /// </summary>
        public static object CalculateUtil(this ExcelWorksheet worksheet, string formula, ExcelCalculationOption options = null, int row = -1, int column = -1)
        {
            // A null worksheet is a caller error; a null, empty or all-blank formula is not, and
            // yields null without calculating anything.
            if (worksheet == null)
                throw new ArgumentNullException(nameof(worksheet));
            if (string.IsNullOrEmpty(formula?.Trim()))
                return null;

            options = options ?? new ExcelCalculationOption();
            // Without a full cell position the public EPPlus Calculate(formula) is used; it sits
            // outside the try, so its exceptions reach the caller.
            if (row < 1 || column < 1)
                return worksheet.Calculate(formula, options);

            try
            {
                ExcelWorkbook workbook = worksheet.Workbook;
                // Init and the workbook's FormulaParser are internal, so both are reached by
                // reflection; Init runs before the parser is taken, and InitNewCalc with
                // Type.EmptyTypes selects the parameterless overload.
                typeof(CalculationExtension).GetMethod("Init", AnyMember).Invoke(null, new object[] { workbook });
                FormulaParser parser = (FormulaParser)GetProperty(typeof(ExcelWorkbook), workbook, "FormulaParser");
                InvokeMethod(typeof(FormulaParser), parser, "InitNewCalc", null, Type.EmptyTypes);
                if (formula[0] == '=')
                    formula = formula.Substring(1);

                // DependencyChainFactory is internal; Create is pinned to its (ExcelWorksheet,
                // string, ExcelCalculationOption) overload, and the chain's non-public list and
                // CalcOrder fields are read directly.
                Type chainFactory = GetTypeForEPPlusInternalClass("OfficeOpenXml.FormulaParsing.DependencyChainFactory");
                object chain = InvokeMethod(chainFactory, null, "Create", new object[] { worksheet, formula, options }, new[] { typeof(ExcelWorksheet), typeof(string), typeof(ExcelCalculationOption) });
                System.Collections.IList list = (System.Collections.IList)chain.GetType().GetField("list", AnyMember).GetValue(chain);
                List<int> calcOrder = (List<int>)chain.GetType().GetField("CalcOrder", AnyMember).GetValue(chain);
                // The code relies on list[0] being the formula itself and on its step being the
                // last in CalcOrder; dropping that step lets CalcChain calculate only the cells
                // the formula reads, leaving the formula for ParseCell.
                object formulaCell = list[0];
                calcOrder.RemoveAt(calcOrder.Count - 1);
                typeof(CalculationExtension).GetMethod("CalcChain", AnyMember).Invoke(null, new[] { workbook, parser, chain });

                // ParseCell gets the formula's tokens with the sheet name, row and column, so
                // references resolve as if the formula stood in that cell; it is found by name and
                // four arguments.
                object tokens = formulaCell.GetType().GetProperty("Tokens", AnyMember).GetValue(formulaCell, null);
                return InvokeMethod(typeof(FormulaParser), parser, "ParseCell", new[] { tokens, worksheet.Name, row, column }, null);
            }
            catch (Exception ex)
            {
                // Every failure in this path, including a reflection lookup that finds no member,
                // is returned rather than thrown, so callers must test the result's type.
                return new ExcelErrorValueException(eErrorType.Value);
            }
        }

        /// <summary>
        /// Calculates the cells of the range. With followDependencyChain false only the range's
        /// own formulas are evaluated, against the current values of the cells they read.
        /// </summary>
        public static void CalculateUtil(this ExcelRangeBase range, ExcelCalculationOption options, bool followDependencyChain = true)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            // Following the chain is left entirely to EPPlus's public range Calculate, with
            // default options when none are given.
            if (followDependencyChain)
            {
                range.Calculate(options ?? new ExcelCalculationOption());
                return;
            }

            ExcelWorksheet worksheet = range.Worksheet;
            // The parser is used directly after the same internal Init, with no dependency chain,
            // so cells the formulas read keep whatever values they hold now.
            typeof(CalculationExtension).GetMethod("Init", AnyMember).Invoke(null, new object[] { worksheet.Workbook });
            FormulaParser parser = (FormulaParser)GetProperty(typeof(ExcelWorkbook), worksheet.Workbook, "FormulaParser");
            foreach (ExcelRangeBase cell in range)
            {
                if (string.IsNullOrEmpty(cell.Formula))
                    continue;

                object value;
                try
                {
                    // Each formula is parsed with the cell's absolute address, sheet included, as
                    // its context.
                    value = parser.Parse(cell.Formula, cell.FullAddressAbsolute);
                }
                catch (ExcelErrorValueException ex)
                {
                    // An Excel error raised while parsing becomes the cell's value and the loop
                    // goes on; any other exception stops it, leaving later cells uncalculated.
                    value = ex.ErrorValue;
                }

                // The result is written through the internal SetValueInner, pinned to its (int,
                // int, object) overload.
                InvokeMethod(typeof(ExcelWorksheet), worksheet, "SetValueInner", new[] { cell.Start.Row, cell.Start.Column, value }, new[] { typeof(int), typeof(int), typeof(object) });
            }
        }

        public static void CalculateUtil(this ExcelWorksheet worksheet, ExcelCalculationOption options)
        {
            worksheet.Calculate(options ?? new ExcelCalculationOption());
        }

        /// <summary>
        /// The sheet name is handed to the lexer as the formula's home sheet.
        /// </summary>
        public static IEnumerable<Token> GetTokens(FormulaParser parser, string formula, string worksheetName)
        {
            return parser.Lexer.Tokenize(formula, worksheetName);
        }

        public static TokenType GetTokenType(Token token)
        {
            return token.TokenType;
        }

        #endregion

        #region Ranges

        public static void CopyRange(ExcelRangeBase source, ExcelRangeBase destination)
        {
            source.Copy(destination);
        }

        /// <summary>
        /// The address after rows are inserted at rowFrom: a range below moves down, a range the
        /// insertion falls into grows, a range above stays.
        /// </summary>
        public static ExcelRangeBase AddRow(ExcelRangeBase range, int rowFrom, int rows)
        {
            // Only the address is recomputed; no rows are inserted. For rows 5–8: 3 rows at 5 give
            // 8–11, at 7 give 5–11, at 9 leave 5–8, so insertion at the start row moves the range
            // rather than growing it.
            int startRow = range.Start.Row, endRow = range.End.Row;
            if (rowFrom <= startRow)
            {
                startRow += rows;
                endRow += rows;
            }
            else if (rowFrom <= endRow)
            {
                endRow += rows;
            }

            return range.Worksheet.Cells[startRow, range.Start.Column, endRow, range.End.Column];
        }

        /// <summary>
        /// The same for columns inserted at columnFrom.
        /// </summary>
        public static ExcelRangeBase AddColumn(ExcelRangeBase range, int columnFrom, int columns)
        {
            // For columns 2–4: 2 columns at 2 give 4–6, at 3 give 2–6, at 5 leave 2–4; rows stay
            // as they are.
            int startColumn = range.Start.Column, endColumn = range.End.Column;
            if (columnFrom <= startColumn)
            {
                startColumn += columns;
                endColumn += columns;
            }
            else if (columnFrom <= endColumn)
            {
                endColumn += columns;
            }

            return range.Worksheet.Cells[range.Start.Row, startColumn, range.End.Row, endColumn];
        }

        /// <summary>
        /// Resolves a defined name (sheet-level first, then workbook-level) to the cells it refers
        /// to.
        /// </summary>
        public static ExcelRangeBase GetFormulaAsCellRange(ExcelWorkbook workbook, ExcelWorksheet worksheet, string name)
        {
            // Checking the sheet's names first lets a sheet-local name hide a workbook name of the
            // same text.
            if (worksheet != null && worksheet.Names.ContainsKey(name))
                return worksheet.Names[name];
            if (workbook.Names.ContainsKey(name))
                return workbook.Names[name];

            // Text that is no defined name is read as an address; its sheet part comes from
            // EPPlus's internal WorkSheet property, and without one the given worksheet is used.
            var address = new ExcelAddress(name);
            string sheetName = (string)GetProperty(typeof(ExcelAddressBase), address, "WorkSheet");
            ExcelWorksheet sheet = string.IsNullOrEmpty(sheetName) ? worksheet : workbook.Worksheets[sheetName];
            return sheet.Cells[address.Address];
        }

        public static string GetWorkSheetName(this ExcelAddressBase address)
        {
            // A range tied to a worksheet reports that sheet's name; a plain address falls back to
            // the sheet part it was parsed with.
            if (address is ExcelRangeBase range && range.Worksheet != null)
                return range.Worksheet.Name;

            return (string)GetProperty(typeof(ExcelAddressBase), address, "WorkSheet");
        }

        public static ExcelDrawing GetTopLevelDrawingType(ExcelDrawing drawing)
        {
            // Returns the drawing passed in, unchanged.
            return drawing;
        }

        /// <summary>
        /// Writes a formula, with or without its leading '='; an array formula covers the whole
        /// range.
        /// </summary>
        public static void SetFormulaUtility(this ExcelRangeBase range, string formula, bool isArrayFormula)
        {
            // A null formula is written as empty; exactly one leading '=' is removed, so "==A1" is
            // written as "=A1".
            formula = formula ?? string.Empty;
            if (formula.StartsWith("="))
                formula = formula.Substring(1);

            if (isArrayFormula)
                range.CreateArrayFormula(formula);
            else
                range.Formula = formula;
        }

        #endregion

        #region Pivot tables and slicers

        /// <summary>
        /// One entry per pivot cache of the workbook, however many pivot tables share it.
        /// </summary>
        public static List<SharedPivotCacheDefinition> GetExcelPivotCacheDefinitions(ExcelWorkbook workbook)
        {
            // Grouping by the cache definition's part URI puts pivot tables that share a cache
            // into one SharedPivotCacheDefinition; a workbook without pivot tables yields an empty
            // list.
            return workbook.Worksheets.SelectMany(w => w.PivotTables)
                .GroupBy(p => p.CacheDefinition.CacheDefinitionUri.OriginalString)
                .Select(g => new SharedPivotCacheDefinition(workbook, g.ToList()))
                .ToList();
        }

        public static IList<CacheField> GetCacheFields(ExcelPivotTable pivotTable)
        {
            // Cache fields come from the cache definition XML in document order, one CacheField
            // per cacheField node.
            var cacheDefinition = pivotTable.CacheDefinition.CacheDefinitionXml;
            var namespaceManager = SharedPivotCacheDefinition.CreateNamespaceManager(cacheDefinition.NameTable);
            return cacheDefinition.SelectNodes("//d:cacheFields/d:cacheField", namespaceManager)
                .Cast<System.Xml.XmlNode>()
                .Select(node => new CacheField(namespaceManager, node))
                .ToList();
        }

        public static IEnumerable<ExcelSlicerCache> GetExcelWorkbookSlicerCaches(ExcelWorkbook workbook)
        {
            return ExcelSlicerCache.Load(workbook);
        }

        #endregion

        #region Values

        public static bool TryParseObjectToDecimal(object value, out double result)
        {
            // The result is 0 on every false return. Booleans are refused, so TRUE never counts as
            // 1; a DateTime becomes its OLE Automation serial, the number Excel stores for dates.
            result = 0;
            switch (value)
            {
                case null:
                    return false;
                case bool _:
                    return false;
                case DateTime date:
                    result = date.ToOADate();
                    return true;
                // Other convertible values, numbers included, convert with the invariant culture;
                // a conversion that throws, as from a char, gives false.
                case IConvertible convertible when !(value is string):
                    try
                    {
                        result = convertible.ToDouble(CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                default:
                    // Strings and non-convertible values are parsed from their text with
                    // NumberStyles.Any in the current culture, so thousands separators and
                    // currency symbols pass; under a comma-decimal culture "1,5" gives 1.5.
                    return double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out result);
            }
        }

        /// <summary>
        /// Numbers are serial dates; text is read as a date, then as a serial date. An error value
        /// or anything else fails with the error type (#VALUE! unless the value is an error).
        /// </summary>
        public static bool TryParseDateObject(object value, out DateTime date, out eErrorType? errorType)
        {
            // Both outputs start defined, so every return path leaves them set.
            date = DateTime.MinValue;
            errorType = null;
            switch (value)
            {
                case DateTime d:
                    date = d;
                    return true;
                case ExcelErrorValue error:
                    errorType = error.Type;
                    return false;
                case string text:
                    if (DateUtility.TryParseDate(text, out date) || DateUtility.TryParseSerialDate(text, out date))
                        return true;
                    break;
                default:
                    // A number too large for a date, such as 1e10, makes FromOADate throw and is
                    // reported as #NUM! rather than #VALUE!.
                    if (!(value is bool) && TryParseObjectToDecimal(value, out double serial))
                    {
                        try
                        {
                            date = DateTime.FromOADate(serial);
                            return true;
                        }
                        catch (ArgumentException)
                        {
                            errorType = eErrorType.Num;
                            return false;
                        }
                    }
                    break;
            }

            // Null, booleans, unreadable text and values that read as no number all end here.
            errorType = eErrorType.Value;
            return false;
        }

        #endregion

        public static void OpenXMLClose(SpreadsheetDocument document)
        {
            // A null document is ignored; otherwise it is disposed.
            document?.Dispose();
        }
    }
}
