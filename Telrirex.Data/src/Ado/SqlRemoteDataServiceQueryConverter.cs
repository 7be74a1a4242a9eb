/*
 * Normalises the literals inside a remote filter string before it is passed on. For date and
 * numeric fields, each literal token is rewritten into an invariant-culture form, while operators
 * and other tokens are copied unchanged; filters on other field types are returned as given. For
 * tables carrying the SqlEquals prefix, the field is not looked up in the schema but decoded from
 * an encoded descriptor and created on the fly.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
    internal class SqlRemoteDataServiceQueryConverter : RemoteDataServiceQueryConverter
    {
        /// <summary>
        /// A literal counts as quoted only when it both starts and ends with this character.
        /// </summary>
        private const string QuoteCharacter = "'";
        public SqlRemoteDataServiceQueryConverter(DataSourceSchema schema)
            : base(schema)
        {
        }

        /// <summary>
        /// The same field decides the conversion for every literal in the filter. Under a wildcard
        /// filter, date and real literals become empty strings, while other numeric literals are
        /// kept.
        /// </summary>
        protected override string ParseFilter(string table, string field, string filter)
        {
            FieldInfo fieldInfo;

            // For prefixed tables the field is decoded from the field string instead of being
            // looked up; for example, "2D=Shipped" yields a date field named Shipped.
            if (table.StartsWith(SqlEquals.Prefix, StringComparison.InvariantCultureIgnoreCase))
                fieldInfo = ParseField(Schema, field);
            else
                fieldInfo = Schema.Tables[table].Fields[field];


            if (Schema.FieldIsDate(fieldInfo) || Schema.FieldIsNumeric(fieldInfo))
            {
                StringBuilder filterString = new StringBuilder();
                // Only literal tokens are converted; operators, parentheses and separators are
                // appended exactly as the tokenizer returns them.
                FilterTokenizer tokenizer = new FilterTokenizer(filter);
                while (tokenizer.MoveNext())
                {
                    if (tokenizer.Token.TokenType == FilterTokenType.Literal)
                    {
                        if (Schema.FieldIsDate(fieldInfo))
                            filterString.Append(ParseDateLiteral(filter, tokenizer.Token.Value));
                        else if (Schema.FieldIsNumeric(fieldInfo))
                            filterString.Append(ParseNumericLiteral(fieldInfo.Type, filter, tokenizer.Token.Value));
                    }
                    else
                        filterString.Append(tokenizer.Token.Value);
                }

                return filterString.ToString();
            }

            return filter;
        }

        /// <summary>
        /// Accepts either an invariant-culture date or a serial date number, and anything else
        /// makes the whole filter invalid. An empty quoted value, including a bare "@@", is
        /// returned unchanged as "''".
        /// </summary>
        private string ParseDateLiteral(string filter, string literal)
        {
            if (filter.IsWildcardFilter())
                return string.Empty;

            literal = ParseSpecialCharacterEscape(literal);

            if (IsQuoted(literal))
            {
                if (literal == "''")
                    return literal;

                literal = literal.Unquote(QuoteCharacter);
            }

            DateTime date;
            if (!DateUtility.TryParseDate(literal, out date, CultureInfo.InvariantCulture)
                && !DateUtility.TryParseSerialDate(literal, out date))
                throw new InvalidFilterException(filter);

            // Leading and trailing invariant date separators are trimmed from the formatted date,
            // so only the date text itself is emitted.
            return DateUtility.DateToString(date, CultureInfo.InvariantCulture).Trim(CultureInfo.InvariantCulture.DateTimeFormat.DateSeparator.ToCharArray());
        }

        /// <summary>
        /// The field type is read as an SqlDbType. Only the five fractional types are normalised;
        /// integer and all other types keep the literal as written.
        /// </summary>
        private string ParseNumericLiteral(int fieldType, string filter, string literal)
        {
            switch ((SqlDbType)fieldType)
            {
                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Money:
                case SqlDbType.Real:
                case SqlDbType.SmallMoney:
                    return ParseRealLiteral(filter, literal);
            }

            return literal;
        }

        /// <summary>
        /// Tries decimal first and falls back to double, which also accepts exponents such as
        /// "1e5". Both parses use the current culture and the output uses the invariant one, so
        /// "1,5" under a comma-decimal culture becomes "1.5".
        /// </summary>
        private string ParseRealLiteral(string filter, string literal)
        {
            if (filter.IsWildcardFilter())
                return string.Empty;

            literal = ParseSpecialCharacterEscape(literal);

            if (IsQuoted(literal))
                literal = literal.Unquote('\'');

            decimal decimalLiteral;
            if (decimal.TryParse(literal, out decimalLiteral))
                return decimalLiteral.ToString(CultureInfo.InvariantCulture);

            double doubleLiteral;
            if (!double.TryParse(literal, out doubleLiteral))
                throw new InvalidFilterException(filter);

            return doubleLiteral.ToString(CultureInfo.InvariantCulture);
        }

        private string ParseSpecialCharacterEscape(string literal)
        {
            if (literal.StartsWith("@@"))
                return literal.Length <= "@@".Length ? "''" : literal.Substring("@@".Length);

            return literal;
        }

        private bool IsQuoted(string literal)
        {
            return literal.StartsWith(QuoteCharacter) && literal.EndsWith(QuoteCharacter);
        }

        /// <summary>
        /// Expects a single digit, a category letter S, D, N, B or G, an equals sign and the field
        /// name, matched case-insensitively. For example, "1N=Amount" creates a numeric field named
        /// Amount through the schema, which the cast requires to be an AdoDataSourceSchema. Empty
        /// input throws ArgumentNullException; any other mismatch throws
        /// InvalidSqlEqualsFilterFieldFormatException.
        /// </summary>
        private FieldInfo ParseField(DataSourceSchema schema, string fieldString)
        {
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

            if (string.IsNullOrEmpty(fieldString))
                throw new ArgumentNullException("fieldString");

            Match fieldInfoMatch = GartaDex.Regex.Match(fieldString, @"^(?<group>\d{1})(?<type>[SDNBG]{1})=(?<field>.+)$", options);
            if (fieldInfoMatch.Success)
            {
                string field = fieldInfoMatch.Groups["field"].Value;
                FieldCategories category = GetFieldCategory(fieldInfoMatch.Groups["type"].Value);
                return ((AdoDataSourceSchema) schema).CreateField(field, category);
            }

            throw new InvalidSqlEqualsFilterFieldFormatException(fieldString);
        }

        /// <summary>
        /// Maps the letter case-insensitively: S to string, D to date, B to boolean, N to numeric
        /// and G to GUID. Any other letter throws.
        /// </summary>
        private FieldCategories GetFieldCategory(string category)
        {
            if (string.Compare(category, "S", StringComparison.InvariantCultureIgnoreCase) == 0)
                return FieldCategories.String;

            if (string.Compare(category, "D", StringComparison.InvariantCultureIgnoreCase) == 0)
                return FieldCategories.Date;

            if (string.Compare(category, "B", StringComparison.InvariantCultureIgnoreCase) == 0)
                return FieldCategories.Boolean;

            if (string.Compare(category, "N", StringComparison.InvariantCultureIgnoreCase) == 0)
                return FieldCategories.Numeric;

            if (string.Compare(category, "G", StringComparison.InvariantCultureIgnoreCase) == 0)
                return FieldCategories.Guid;

            throw new ArgumentException(string.Format("Field category {0} is unrecognized.", category));
        }
    }
}
