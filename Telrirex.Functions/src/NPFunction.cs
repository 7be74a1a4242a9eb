using System;
using System.Collections.Generic;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Functions
{
    /// <summary>
    /// Represents an instance of a NP() function.
    /// </summary>
    internal class NPFunction : TelrirexFunction
    {
        private const string DropWhat = "Drop";
        private const string DropSnippet = "DropSnippet";

        /// <summary>
        /// Gets the name of the function.
        /// </summary>
        public override string Name
        {
            get { return NP; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NPFunction"/> class.
        /// </summary>
        /// <param name="args">The function arguments.</param>
        public NPFunction(object[] args)
            : base(args)
        {
        }

        /// <summary>
        /// Parses the function arguments. This should load up the information
        /// specific to this function format.
        /// </summary>
        protected override void ParseArgs()
        {
            // The first argument picks the NP variant. Drop and DropSnippet are matched first; any
            // other value is treated as a utility type name.
            string what = GetArg(0, false, () => StringResources.WhatCaption).ExtractString();

            if (what.IsEquivalentTo(DropWhat))
            {
                ParseDropFunction();
                return;
            }
            
            if(what.IsEquivalentTo(DropSnippet))
            {
                // DropSnippet reads no further arguments.
                FunctionType = FunctionTypes.DropSnippet;
                TelemetryWhat = DropSnippet;
                return;
            }

            // If we got to this point, it means we have a utility function    
            ParseUtilityFunction(what);
        }

        /// <summary>
        /// Parses a Drop() function.
        /// </summary>
        private void ParseDropFunction()
        {
            // Get the NL arguments.
            object[] nlArgs = new object[ArgCount - 1];

            // Every argument after "Drop" is passed on unchanged as the argument list of an NL
            // function. For example, NP("Drop","Rows",x) becomes NL("Rows",x). This relies on
            // ArgCount being at least 1 so the array length is not negative.
            for (int i = 1; i < ArgCount; i++)
            {
                nlArgs[i - 1] = Args[i];
            }

            // The NLFunction constructor is what reads the copied arguments. The members below are
            // copied from it, so an invalid NL argument list fails here.
            NLFunction nlFunction = new NLFunction(nlArgs);

            // Store all the NL function data.
            QueryInfo = nlFunction.QueryInfo;
            ReplicatorInfo = nlFunction.ReplicatorInfo;
            DataSourceName = nlFunction.DataSourceName;
            CompanyName = nlFunction.CompanyName;
            FunctionType = FunctionTypes.Drop;
            LookupHeaders = nlFunction.LookupHeaders;
            TelemetryWhat = DropWhat;
        }

        /// <summary>
        /// Parses the utility.
        /// </summary>
        /// <param name="what">The what.</param>
        private void ParseUtilityFunction(string what)
        {
            // An unrecognized name becomes UtilityTypes.Unknown and reaches the default case,
            // which throws.
            var utilityType = TelrirexTags.ParseEnumValue(what, UtilityTypes.Unknown);
            UtilityInfo = new UtilityInfo(utilityType);
            FunctionType = FunctionTypes.Utility;
            // TelemetryWhat records the type as parsed. Difference, Intersect and Union may later
            // switch UtilityType to a scalar form, but this value stays as first parsed.
            TelemetryWhat = utilityType.ToString();

            switch (utilityType)
            {
                case UtilityTypes.Companies:
                    ParseCompaniesArgs();
                    break;
                case UtilityTypes.DataSources:
                    ParseDataSourcesArgs();
                    break;
                case UtilityTypes.DateFilter:
                    ParseDateFilterArgs();
                    break;
                case UtilityTypes.Difference:
                    ParseDifferenceArgs();
                    break;
                case UtilityTypes.Eval:
                // XMLA takes the same single formula argument as Eval.
                case UtilityTypes.XMLA:
                    ParseEvalArgs();
                    break;
                case UtilityTypes.Format:
                    ParseFormatArgs();
                    break;
                case UtilityTypes.Intersect:
                    ParseIntersectArgs();
                    break;
                case UtilityTypes.Join:
                    ParseJoinArgs();
                    break;
                case UtilityTypes.Split:
                    ParseSplitArgs();
                    break;
                case UtilityTypes.Union:
                    ParseUnionArgs();
                    break;
                case UtilityTypes.Codeunit:
                    ParseCodeUnitArgs();
                    break;
                case UtilityTypes.Dates:
                    ParseDatesArgs();
                    break;
                case UtilityTypes.Integers:
                    ParseIntegersArgs();
                    break;
                case UtilityTypes.Language:
                    ParseLanguageArgs();
                    break;
                case UtilityTypes.Slicer:
                    ParseSlicerArgs();
                    break;
                default:
                    throw new InvalidWhatArgumentException(what);
            }
        }

        /// <summary>
        /// Parses the slicer args.
        /// </summary>
        private void ParseSlicerArgs()
        {
            object name = GetArg(1, false, () => StringResources.SlicerNameCaption);
            UtilityInfo.SlicerName = name.ExtractString();
        }

        /// <summary>
        /// Parses the eval args.
        /// </summary>
        private void ParseEvalArgs()
        {
            object formula = GetArg(1, false, () => StringResources.FormulaCaption);
            UtilityInfo.EvalFormula = formula.ExtractString();
        }

        /// <summary>
        /// Parses the date filter args.
        /// </summary>
        private void ParseDateFilterArgs()
        {
            object date = GetArg(1, false, () => StringResources.StartDateCaption);
            UtilityInfo.StartDate = ParseDateArg(date);
            date = GetArg(2, false, () => StringResources.EndDateCaption);
            UtilityInfo.EndDate = ParseDateArg(date);
        }

        /// <summary>
        /// Parses the split args.
        /// </summary>
        private void ParseSplitArgs()
        {
            // This one is easy!
            ValueCollection values = new ValueCollection { "Split" };

            object value = GetArg(1, false, () => StringResources.StringCaption);
            values.Add(value);

            value = GetArg(2, false, () => StringResources.SplitStringCaption);
            values.Add(value);

            UtilityInfo.Lists.Add(values);
        }

        /// <summary>
        /// Parses the join args.
        /// </summary>
        private void ParseJoinArgs()
        {
            ValueCollection values = new ValueCollection();

            // This may or may not be an array...
            object arrayObject = GetArg(1);
            // A range or array argument arrives as object[]. Anything else is treated as a
            // single-item list, and an empty string adds nothing.
            object[] arrayValues = arrayObject as object[];

            if (arrayValues != null)
            {
                values.AddRange(arrayValues);
            }
            else
            {
                // Make it an array...
                string value = arrayObject.ExtractString();
                
                if (!string.IsNullOrEmpty(value))
                {
                    values.Add(value);
                }
            }

            UtilityInfo.Lists.Add(values);

            arrayObject = GetArg(2, false, () => StringResources.JoinStringCaption);
            UtilityInfo.JoinString = arrayObject.ExtractString();
        }

        /// <summary>
        /// Parses the format args.
        /// </summary>
        private void ParseFormatArgs()
        {
            UtilityInfo.FormatExpression = GetArg(1, false, () => StringResources.ExpressionCaption);
            UtilityInfo.FormatString = GetArg(2, false, () => StringResources.FormatCaption).ExtractString();
        }

        /// <summary>
        /// Parses the companies args.
        /// </summary>
        private void ParseCompaniesArgs()
        {
            // Parse out the NP args
            ValueCollection values = new ValueCollection { "Companies" };
            
            object value = GetArg(1, false, () => StringResources.CompanyFilterCaption);
            values.Add(value.ExtractString());
            value = GetArg(2, false, () => StringResources.DataSourceCaption);
            string dataSource = value.ExtractString();
            values.Add(dataSource);
            DataSourceName = dataSource;

            UtilityInfo.Lists.Add(values);
        }

        /// <summary>
        /// Parses the data sources args.
        /// </summary>
        private void ParseDataSourcesArgs()
        {
            // Parse out the NP args
            var values = new ValueCollection { "DataSources" };
            UtilityInfo.Lists.Add(values);
        }

        /// <summary>
        /// Parses the difference args.
        /// </summary>
        private void ParseDifferenceArgs()
        {
            // Step one: inspect the types of the args.  If all of them are
            // strings, we have a scalar difference.  Otherwise we
            // have an list difference.
            if (Array.TrueForAll(Args, a => !(a is Array)))
            {
                //This is a scalar difference
                UtilityInfo.UtilityType = UtilityTypes.DifferenceNonArray;
                ValueCollection values = new ValueCollection { "Difference" };

                for (int i = 1; i < ArgCount; i++)
                {
                    object value = GetArg(i);

                    // Null and empty arguments are dropped, so a gap between list items does not
                    // become an empty entry.
                    if (value != null && !string.IsNullOrEmpty(value.ToString()))
                    {
                        values.Add(value);
                    }
                }

                UtilityInfo.Lists.Add(values);
            }
            else
            {
                //We have array arguments so parse these as Arrays
                ParseArrayArgs();
            }

            // Scalar mode always produces one list. Array mode produces one list per non-empty
            // argument, so passing more than two non-empty arguments throws.
            if (UtilityInfo.Lists.Count > 2)
            {
                throw new TelrirexFunctionArgumentException(StringResources.InvalidDifferenceArgumentsMessage);
            }
        }

        /// <summary>
        /// Parses the intersect args.
        /// </summary>
        private void ParseIntersectArgs()
        {
            // Step one: inspect the types of the args.  If all of them are
            // strings, we have a scalar intersect.  Otherwise we
            // have an list intersect.
            if (Array.TrueForAll(Args, a => !(a is Array)))
            {
                //This is a scalar intersect
                UtilityInfo.UtilityType = UtilityTypes.IntersectNonArray;
                ValueCollection values = new ValueCollection { "Intersect" };
                for (int i = 1; i < ArgCount; i++)
                {
                    object value = GetArg(i);
                    if (value != null && !string.IsNullOrEmpty(value.ToString()))
                    {
                        values.Add(value);
                    }
                }
                UtilityInfo.Lists.Add(values);
            }
            else
            {
                //We have array arguments so parse these as Arrays
                ParseArrayArgs();
            }
            // The same two-list limit as Difference applies here.
            if (UtilityInfo.Lists.Count > 2)
            {
                throw new TelrirexFunctionArgumentException(StringResources.InvalidIntersectArgumentsMessage);
            }
        }

        /// <summary>
        /// Parses the array args.
        /// </summary>
        private void ParseArrayArgs()
        {
            List<ValueCollection> lists = new List<ValueCollection>();

            for (int i = 1; i < ArgCount ; i++)
            {
                object arrayObject = GetArg(i);

                // Empty arguments add no list at all, so list positions follow the non-empty
                // arguments rather than argument numbers.
                if (arrayObject != null && !string.IsNullOrEmpty(arrayObject.ToString()))
                {
                    ValueCollection values = new ValueCollection();
                    // A non-list argument becomes a list with one item, which lets scalars mix
                    // with arrays.
                    IList<object> objects = arrayObject as IList<object>;

                    if (objects != null)
                    {
                        values.AddRange(objects);
                    }
                    else
                    {
                        values.Add(arrayObject);
                    }

                    lists.Add(values);
                }
            }
            // This replaces any lists already in UtilityInfo rather than appending to them.
            UtilityInfo.Lists = lists.ToArray();
        }

        /// <summary>
        /// Parses the union args.
        /// </summary>
        private void ParseUnionArgs()
        {
            // Union has no limit on the number of lists, unlike Difference and Intersect.
            if (Array.TrueForAll(Args, a => !(a is Array)))
            {
                //This is a scalar union
                UtilityInfo.UtilityType = UtilityTypes.UnionNonArray;
                ValueCollection values = new ValueCollection { "Union" };
                for (int i = 1; i < ArgCount; i++)
                {
                    object value = GetArg(i);
                    if (value != null && !string.IsNullOrEmpty(value.ToString()))
                    {
                        values.Add(value);
                    }
                }
                UtilityInfo.Lists.Add(values);
                return;
            }
            ParseArrayArgs();
        }

        /// <summary>
        /// Parses the date arg.
        /// </summary>
        /// <param name="dateArg">The date arg.</param>
        /// <returns></returns>
        private string ParseDateArg(object dateArg)
        {
            if (dateArg is DateTime)
            {
                return DateUtility.DateToString((DateTime)dateArg, null);
            }
            return dateArg.ExtractString();
        }

        /// <summary>
        /// Parses the code unit args.
        /// </summary>
        private void ParseCodeUnitArgs()
        {
            FunctionType = FunctionTypes.WebServiceQuery;
            UtilityInfo.Codeunit = GetArg(1).ExtractString();
            UtilityInfo.CodeunitFunction = GetArg(2).ExtractString();

            // Loop through the remaining arguments to pull out any arguments we are sending and add them
            // to the value collection to send along with the request.
            ValueCollection parameters = new ValueCollection();

            // Walk the arguments backwards so that any trailing empty arguments are trimmed off.
            bool validEmptyValues = false;

            // The loop walks backwards and skips nulls until the first non-null value. After that,
            // inner nulls become empty strings so parameter positions are kept. For example,
            // arguments 3=a, 4=null, 5=b, 6..12=null give [a, "", b].
            for (int i = 12; i >= 3; i--)
            {
                object paramValue = GetArg(i);

                if (validEmptyValues || paramValue != null)
                {
                    if (paramValue == null)
                    {
                        paramValue = string.Empty;
                    }

                    parameters.Insert(0, paramValue);
                    validEmptyValues = true;
                }
            }

            UtilityInfo.Lists.Add(parameters);

            string companyName = GetArg(13).ExtractString();
            // A leading "@@" is removed from the company name, so "@@Cronus" becomes "Cronus".
            CompanyName = companyName.StartsWith("@@") ? companyName.Substring(2) : companyName;

            string dataSource = GetArg(14).ExtractString();
            DataSourceName = dataSource;
        }

        /// <summary>
        /// Parses the dates args.
        /// </summary>
        private void ParseDatesArgs()
        {
            // Parse out the NP args
            ValueCollection values = new ValueCollection { "Dates" };

            object date = GetArg(1, false, () => StringResources.StartDateCaption);

            // IsValidDate returns true for null, empty, int, DateTime and any text that parses as
            // a date or number, and it throws otherwise. So this test never skips a value; it
            // either adds the value or throws.
            if (IsValidDate(date))
            {
                // DateTime values are converted by DateUtility.DateToString; other values are
                // passed through ExtractString.
                values.Add(ParseDateArg(date));
            }

            date = GetArg(2, false, () => StringResources.EndDateCaption);

            if (IsValidDate(date))
            {
                values.Add(ParseDateArg(date));
            }

            date = GetArg(3, false, () => StringResources.PeriodTypeCaption);
            // ParsePeriodType can return null when the argument is missing, so the list may hold a
            // null entry here.
            values.Add(ParsePeriodType(date));

            date = GetArg(4, false, () => StringResources.ReturnPeriodEndCaption);
            // Convert.ToString turns null into an empty string, which ParseReturnEndOfPeriod reads
            // as "False".
            values.Add(ParseReturnEndOfPeriod(Convert.ToString(date)));

            UtilityInfo.Lists.Add(values);
        }

        private string ParseReturnEndOfPeriod(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return "False";
            }
            bool b;
            //First check if this is a boolean literal
            if (bool.TryParse(arg, out b))
            {
                return b
                    ? "True"
                    : "False";
            }
            //Next check if we have a numeric expression
            double d;

            // Any number that parses counts: zero gives "False" and any other value gives "True",
            // so "2" becomes "True". bool.TryParse runs first, so "true" and "false" never reach
            // this check.
            if (double.TryParse(arg, out d))
            {
                return d == 0
                    ? "False"
                    : "True";
            }
            //Finally, check for the explicit tags, "True"/"False"
            if (TelrirexTags.AreEqual(arg, "True"))
            {
                return "True";
            }
            if (TelrirexTags.AreEqual(arg, "False"))
            {
                return "False";
            }
            throw new TelrirexFunctionArgumentException(StringResources.InvalidReturnEndOfPeriodMessage);
        }

        private bool IsValidDate(object dateArg)
        {
            //Nullable dates are valid--use the financial period start
            if (dateArg == null)
            {
                return true;
            }
            if (dateArg is int)
            {
                return true;
            }
            if (dateArg is DateTime)
            {
                // If the arg is already a date then return it
                return true;
            }

            string dateValue = dateArg.ToString();

            // Otherwise, do some checking
            if (string.IsNullOrEmpty(dateValue))
            {
                return true;
            }

            DateTime parsedResult;

            if (DateTime.TryParse(dateValue, out parsedResult))
            {
                return true;
            }

            int parsedInt;

            if (int.TryParse(dateValue, out parsedInt))
            {
                return true;
            }

            double parsedDouble;

            if (double.TryParse(dateValue, out parsedDouble))
            {
                return true;
            }

            // Otherwise there was a formatting problem.
            throw new TelrirexFunctionArgumentException(string.Format(StringResources.InvalidDateFormatMessage, dateValue));
        }

        /// <summary>
        /// Parses the type of the period.
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <returns></returns>
        private string ParsePeriodType(object arg)
        {
            // A null argument gives null and empty text gives an empty string, so callers see two
            // different "missing" values.
            if(arg == null)
            {
                return null;
            }

            var text = arg.ToString();

            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (TelrirexTags.AreEqual(text, "Day"))
            {
                return "Day";
            }
            if (TelrirexTags.AreEqual(text, "Week"))
            {
                return "Week";
            }
            if (TelrirexTags.AreEqual(text, "Month"))
            {
                return "Month";
            }
            if (TelrirexTags.AreEqual(text, "Quarter"))
            {
                return "Quarter";
            }
            if (TelrirexTags.AreEqual(text, "Year"))
            {
                return "Year";
            }

            // Any text other than the five period names throws.
            throw new TelrirexFunctionArgumentException(string.Format(StringResources.InvalidPeriodType, text));
        }
        
        /// <summary>
        /// Parses the integers args.
        /// </summary>
        private void ParseIntegersArgs()
        {
            // Parse out the NP args
            ValueCollection values = new ValueCollection { "Integers"};
            
            object number = GetArg(1, false, () => StringResources.StartNumberCaption);
            // As with dates, IsValidNumber either returns true or throws. The original argument
            // object is added as is, not the parsed number.
            if (IsValidNumber(number))
            {
                values.Add(number);
            }

            number = GetArg(2, false, () => StringResources.EndNumberCaption);
            if (IsValidNumber(number))
            {
                values.Add(number);
            }
            
            UtilityInfo.Lists.Add(values);
        }

        /// <summary>
        /// Parses the language args.
        /// </summary>
        private void ParseLanguageArgs()
        {
            ValueCollection values = new ValueCollection();

            object dsName = GetArg(1, false, () => StringResources.DataSourceCaption);
            string dataSource = dsName.ExtractString();
            values.Add(dataSource);
            DataSourceName = dataSource;

            UtilityInfo.Lists.Add(values);
        }
  
        /// <summary>
        /// Determines whether [is valid number] [the specified number arg].
        /// </summary>
        /// <param name="numberArg">The number arg</param>
        /// <returns>
        /// <c>true</c> if [is valid number] [the specified number arg]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidNumber(object numberArg)
        {
            // Null array elements are allowed
            if (numberArg == null)
            {
                return true;
            }

            // Same for empty strings.
            if (string.IsNullOrEmpty(numberArg.ToString()))
            {
                return true;
            }

            double parsedDouble;

            // Any string that int.TryParse accepts also parses as a double, so the int check below
            // only adds a second attempt.
            if (double.TryParse(numberArg.ToString(), out parsedDouble))
            {
                return true;
            }

            int parsedInt;

            if (int.TryParse(numberArg.ToString(), out parsedInt))
            {
                return true;
            }

            throw new TelrirexFunctionArgumentException(string.Format(StringResources.InvalidNumberMessage, numberArg));
        }
    }
}
