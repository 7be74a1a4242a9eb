using PririNor.EPPlus;
using GartaDex;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;

namespace PririNor.Engine {
  /// <summary>
  /// Evaluates "||" list formulas. Each utility returns an object array, except Filter, which may
  /// also return an Excel error value.
  /// </summary>
  static class BarBar {

    /// <summary>
    /// The first argument carries the "||" marker and the utility name. The marker is cut off by
    /// length, and the remaining arguments are handed to the utility unchanged.
    /// </summary>
    public static object Evaluate(string barbarString, ExcelWorksheet currentWorksheet) {

      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Evaluate))) {
        if (String.IsNullOrEmpty(barbarString)) {
          throw new ArgumentNullException("barbarString");
        }
        var args = barbarString.Split(",", "\"", true, false);
        args[0] = args[0].Substring("||".Length).Unquote("\"");

        UtilityTypes utilType;
        // This overload is case-sensitive, so the name must match a UtilityTypes member exactly. A
        // numeric string also parses, and if it is not a handled member it falls through to the
        // exception below.
        if (Enum.TryParse(args[0], out utilType)) {
          switch (utilType) {
            case UtilityTypes.Union: return Union(args, currentWorksheet);
            case UtilityTypes.Intersect: return Intersect(args, currentWorksheet);
            case UtilityTypes.Difference: return Difference(args, currentWorksheet);
            case UtilityTypes.Integers: return Integers(args);
            case UtilityTypes.Dates: return Dates(args);
            case UtilityTypes.Split: return Split(args, currentWorksheet);
            case UtilityTypes.Companies: return Companies(args);
            // Takes no arguments and returns the supported data source names sorted by name.
            case UtilityTypes.DataSources: return ExecutionContext.Instance.SupportedDataSources.Keys.OrderBy(name => name).ToArray();
            case UtilityTypes.Filter: return Filter(args, currentWorksheet);
            default:
              break;
          }
        }
        // Reached both for names that do not parse and for parsed values that have no case above.
        throw new InvalidOperationException("Could not process the || filter string.");
      }
    }

    /// <summary> 
    /// This method takes the filter arguments and processes them by evaluating 
    /// in NL().
    /// </summary> 
    /// <param name="args">The array of args.  [0] is the utility name and the 
    /// rest are the filter arguments.</param> 
    /// <param name="currentWorksheet">The current worksheet.</param> 
    /// <returns>The items that meet the filter.</returns> 
    private static object Filter(string[] args, ExcelWorksheet currentWorksheet) {
      // Rebuilds the arguments as an NL call with "Rows" first and each argument quoted, e.g. args
      // Filter, a, b become NL("Rows","a","b").
      var filterString = "NL(\"Rows\"," +
        String.Join(",", args.Skip(1).Select(a => a.Quote("\""))) + ")";

      var results = EPPlusUtility.CalculateUtil(currentWorksheet,
        filterString, new ExcelCalculationOption {
          AllowCirculareReferences = true
        });

      // The row list is read from ExecutionContext.Instance.LastResult; the calculation's own
      // return value is used only to detect an error. On an error LastResult is cleared, and the
      // error value is returned in place of a list.
      var actualResults = ExecutionContext.Instance.LastResult;
      var error = results as ExcelErrorValue;
      if (error != null) {
        ExecutionContext.Instance.LastResult = null;
        actualResults = error;
      } else {
        var evxexception = results as ExcelErrorValueException;
        if (evxexception != null) {
          ExecutionContext.Instance.LastResult = null;
          actualResults = evxexception.ErrorValue;
        } else {
          var enumerable = actualResults as IEnumerable<object>;
          if (enumerable != null) {
            // Copies the list into an array so the caller gets a snapshot rather than a live
            // sequence.
            actualResults = enumerable.ToArray();
          }
        }
      }
      return actualResults;
    }

    /// <summary>
    /// Perform the union of two collections of objects.
    /// </summary>
    /// <param name="args">The string array of args.</param>
    /// <param name="currentWorksheet">The worksheet currently doing the processing.</param>
    /// <returns>An IEnumerable<object> that represents the union of
    /// the passed collections.</returns>
    private static IEnumerable<object> Union(string[] args, ExcelWorksheet currentWorksheet) {

      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Union))) {
        var unionResult = new ValueCollection();
        for (var i = 1; i < (args.Length); i++) {

          var processedArg = ProcessArgument(args[i], currentWorksheet);
          unionResult.AddRange(processedArg ?? Enumerable.Empty<object>());
        }
        unionResult.Sort();
        // Sorting before Distinct keeps the result sorted, because Distinct keeps the first
        // occurrence of each item in order.
        return unionResult.Distinct().ToArray();
      }
    }

    /// <summary>
    /// Take the intersection from two collections.
    /// </summary>
    /// <param name="args">The string array of args.</param>
    /// <param name="currentWorksheet">The worksheet currently doing the processing.</param>
    /// <returns>An IEnumerable<object> that represents the intersection of
    /// the passed collections.</returns>
    private static IEnumerable<object> Intersect(string[] args, ExcelWorksheet currentWorksheet) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Intersect))) {
        var tupleArgs = ParseArguments(args, true, currentWorksheet);
        var intersectionResult = new ValueCollection();

        var processedArg1 = tupleArgs.Item1 as IEnumerable<object>;
        // If either operand does not evaluate to a list, the result is empty.
        if (processedArg1 != null) {
          var processedArg2 = tupleArgs.Item2 as IEnumerable<object>;
          if (processedArg2 != null) {
            // Contains uses default equality, so items of different types never match, e.g. the
            // int 1 and the string "1".
            foreach (var item in processedArg1.Where(item => processedArg2.Contains(item))) {
              intersectionResult.Add(item);
            }
            intersectionResult.Sort();
          }
        }
        return intersectionResult.Distinct().ToArray();
      }
    }

    /// <summary> 
    /// Returns the first collection without the elements that are in the second 
    /// collection. 
    /// </summary> 
    /// <param name="args">The string array of args.</param> 
    /// <param name="currentWorksheet">The worksheet currently doing the 
    /// processing.</param> 
    /// <returns>An IEnumerable<object> that represents the first collection 
    /// without the overlapping items from the second collection.</returns> 
    private static IEnumerable<object> Difference(string[] args, ExcelWorksheet currentWorksheet) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Difference))) {
        var tupleArgs = ParseArguments(args, true, currentWorksheet);
        var processedArg1 = tupleArgs.Item1 as IEnumerable<object>;
        var processedArg2 = tupleArgs.Item2 as IEnumerable<object>;

        var differenceResult = new ValueCollection();

        // Keeps each item of the first list that is absent from the second, then sorts and removes
        // duplicates.
        foreach (var item in processedArg1 ?? Enumerable.Empty<object>()) {
          if (processedArg2 == null || !processedArg2.Contains(item)) {
            differenceResult.Add(item);
          }
        }
        differenceResult.Sort();
        return differenceResult.Distinct().ToArray();
      }
    }

    /// <summary>
    /// Returns the integers between the two given.
    /// </summary>
    /// <param name="args">The string array of args.</param>
    /// <returns>An IEnumerable<object> that holds the integers from the start
    /// to the end, inclusive and in that order.</returns>
    private static IEnumerable<object> Integers(string[] args) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Integers))) {
        // Exactly two bounds are required; extra or missing arguments are rejected.
        if (args.Length != 3) {
          throw new ArgumentException("Integers can only be done between two integers");
        }
        int start;
        if (!Int32.TryParse(args[1], out start)) {
          throw new ArgumentException("Start index must be an integer.");
        }
        int end;
        if (!Int32.TryParse(args[2], out end)) {
          throw new ArgumentException("End index must be an integer.");
        }
        var lower = Math.Min(start, end);
        var upper = Math.Max(start, end);
        // The range is built from the smaller bound and reversed when the end is below the start,
        // e.g. 5, 2 gives 5, 4, 3, 2 and 3, 3 gives just 3.
        var range = Enumerable.Range(lower, upper - lower + 1).Cast<object>();
        if (end < start) {
          return range.Reverse().ToArray();
        }
        return range.ToArray();
      }
    }

    /// <summary>
    /// Returns the dates within the bounds and with the specified increments.
    /// </summary>
    /// <param name="args">The string array of args: start, end, step and
    /// whether to step by month.</param>
    /// <returns>An IEnumerable<object> that represents the dates within the
    /// bounds with the specified steps.</returns>
    private static IEnumerable<object> Dates(string[] args) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Dates))) {
        // Arguments that are not given are passed as empty strings, and the DateGenerator decides
        // how to treat them.
        var startDateString = String.Empty;
        var endDateString = String.Empty;
        var step = String.Empty;
        var byMonth = String.Empty;
        if (args.Length > 1) {
          startDateString = args[1];
          if (args.Length > 2) {
            endDateString = args[2];
            if (args.Length > 3) {
              step = args[3];
              if (args.Length > 4) {
                byMonth = args[4];
              }
            }
          }
        }

        var dates = new DateGenerator(startDateString, endDateString, step, byMonth, tag => tag.IsEquivalentTo("True"), tag => tag.IsEquivalentTo("False")).Generate();
        // A null result from the generator becomes an empty list.
        if (dates == null) {
          return new object[0];
        }

        return dates.Cast<object>().ToArray();
      }
    }

    /// <summary>
    /// Splits the given string by various intervals.
    /// </summary>
    /// <param name="args">The array of args for this evaluation.</param>
    /// <param name="currentWorksheet">The currentworksheet doing the processing.</param>
    /// <returns>The collection of strings split by the various intervals.</returns>
    private static IEnumerable<object> Split(string[] args, ExcelWorksheet currentWorksheet) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Split))) {
        // Arguments are not evaluated as "||" formulas here. The first is the text and the second
        // is the separator, and a missing one becomes an empty string.
        var tupleArgs = ParseArguments(args, false, currentWorksheet);
        return (tupleArgs.Item1 as string).Split(tupleArgs.Item2 as string);
      }
    }

    /// <summary>
    /// Returns the list of companies given a datasources.
    /// </summary>
    /// <param name="args">The array of args for this evaluation.</param>
    /// <returns>The list of companies from the given datasource.</returns>
    private static IEnumerable<object> Companies(string[] args) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(Companies))) {
        // args[1] is the company filter and args[2] the data source name; either one defaults to
        // an empty string.
        var filter = args.Length > 1 ? args[1] : String.Empty;
        var name = args.Length > 2 ? args[2] : String.Empty;

        var ds = ExecutionContext.Instance.OpenDataSource(name);
        var companies = ds.GetCompanies(filter);
        if (companies == null) {
          return new object[0];
        }
        return companies.ToArray();
      }
    }

    /// <summary>
    /// Processes this argument.  If this is another || formula, it evaluates
    /// it as such.  This can be recursive.
    /// </summary>
    /// <param name="argument">The argument string.</param>
    /// <param name="currentWorksheet">The worksheet currently doing the processing.</param>
    /// <returns>An enumerable of the results.</returns>
    private static IEnumerable<object> ProcessArgument(string argument, ExcelWorksheet currentWorksheet) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(ProcessArgument))) {
        // A plain argument is a string, so Cast yields its characters as boxed chars, e.g. "abc"
        // gives 'a', 'b', 'c', and an empty string gives no items.
        if (!argument.StartsWith("||")) {
          return argument.Cast<object>().ToArray();
        }

        // Nested "||" formulas recurse through Evaluate. A result that is not a list comes back as
        // null.
        var val = Evaluate(argument, currentWorksheet);
        return (val as IEnumerable<object>)?.ToArray();
      }
    }

    /// <summary>
    /// Parses the argument input and converts them to Tuple.  If 
    /// processArgument is true, it will evaluate Barbar strings too, otherwise 
    /// it will give back the arguments as-is.
    /// </summary>
    /// <param name="args">An array of args, should be length 3.</param>
    /// <param name="processArguments">If false, it will ignore || args and instead
    /// give back the raw arguments.</param>
    /// <param name="currentWorksheet">The worksheet currently doing the processing.</param>
    /// <returns>A tuple where item 1 is the first argument and item 2 is the second,
    /// optionally with the processed arguments.</returns>
    private static Tuple<object, object> ParseArguments(string[] args,
      bool processArguments, ExcelWorksheet currentWorksheet) {
      using (LogBuilder.BeginMethod(LogLevel.All, nameof(BarBar), nameof(ParseArguments))) {
        // Only args[1] and args[2] are used; any further arguments are ignored, and missing ones
        // become empty strings.
        var arg1 = String.Empty;
        var arg2 = String.Empty;
        if (args.Length > 1) {
          arg1 = args[1];
          if (args.Length > 2) {
            arg2 = args[2];
          }
        }

        return processArguments ?
          new Tuple<object, object>(ProcessArgument(arg1,
            currentWorksheet), ProcessArgument(arg2, currentWorksheet)) :
          new Tuple<object, object>(arg1, arg2);
      }
    }
  }
}
