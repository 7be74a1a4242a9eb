/*
 * Gathers the table numbers of nine general ledger tables as string constants, together with the
 * numbers of selected fields. Each nested class holds a table's Id and a Fields class of its field
 * numbers, so callers write a path such as NavGLTables.GLEntry.Fields.Amount instead of a bare
 * number. Numbering is per table, and the same field name often has a different number in each
 * table.
 */
namespace Telrirex.Data.Shared.Nav
{
  // Table and field numbers of the general ledger tables.
  internal static class NavGLTables
  {
    public static class AnalysisView
    {
      public const string Id = "363";

      public static class Fields
      {
        public const string Code = "1";
        public const string Name = "2";
        /// <summary>
        /// The four dimension codes are consecutive, so Dimension n has field number 12 + n. For
        /// example, Dimension3Code is 15.
        /// </summary>
        public const string Dimension1Code = "13";
        public const string Dimension2Code = "14";
        public const string Dimension3Code = "15";
        public const string Dimension4Code = "16";
      }
    }

    public static class AnalysisViewBudgetEntry
    {
      /// <summary>
      /// From BusinessUnitCode on, the numbers run one higher than in AnalysisViewEntry because
      /// BudgetName takes field 2. For example, GLAccountNo is 4 here and 3 there, and Amount is 11
      /// here and 10 there.
      /// </summary>
      public const string Id = "366";

      public static class Fields
      {
        public const string AnalysisViewCode = "1";
        public const string BudgetName = "2";
        public const string BusinessUnitCode = "3";
        public const string GLAccountNo = "4";
        public const string Dimension1ValueCode = "5";
        public const string Dimension2ValueCode = "6";
        public const string Dimension3ValueCode = "7";
        public const string Dimension4ValueCode = "8";
        public const string PostingDate = "9";
        public const string Amount = "11";
      }
    }

    public static class AnalysisViewEntry
    {
      public const string Id = "365";

      public static class Fields
      {
        public const string AnalysisViewCode = "1";
        public const string BusinessUnitCode = "2";
        public const string GLAccountNo = "3";
        public const string Dimension1ValueCode = "4";
        public const string Dimension2ValueCode = "5";
        public const string Dimension3ValueCode = "6";
        public const string Dimension4ValueCode = "7";
        public const string PostingDate = "8";
        public const string Amount = "10";
        /// <summary>
        /// DebitAmount and CreditAmount have constants here but not in AnalysisViewBudgetEntry.
        /// </summary>
        public const string DebitAmount = "11";
        public const string CreditAmount = "12";
      }
    }

    public static class BusinessUnit
    {
      public const string Id = "220";

      public static class Fields
      {
        public const string Code = "1";
        /// <summary>
        /// Name is field 12 in this table, while GLAccount and AnalysisView use 2 and GLBudgetName
        /// uses 1.
        /// </summary>
        public const string Name = "12";
      }
    }

    public static class DimensionValue
    {
      public const string Id = "349";

      public static class Fields
      {
        public const string DimensionCode = "1";
        public const string Code = "2";
        public const string Name = "3";
        public const string Totaling = "5";
        public const string GlobalDimensionNo = "9";
      }
    }

    public static class GLAccount
    {
      public const string Id = "15";

      public static class Fields
      {
        public const string No = "1";
        public const string Name = "2";
        public const string AccountType = "4";
        public const string Indentation = "19";
        /// <summary>
        /// Totaling, Balance and BudgetAtDate are 34, 36 and 37. Field 35 has no constant here.
        /// </summary>
        public const string Totaling = "34";
        public const string Balance = "36";
        public const string BudgetAtDate = "37";
      }
    }

    public static class GLBudgetEntry
    {
      public const string Id = "96";

      public static class Fields
      {
        /// <summary>
        /// Field 1 has no constant in this table, and BudgetName starts at 2. In GLBudgetName, by
        /// contrast, the Name field is 1.
        /// </summary>
        public const string BudgetName = "2";
        public const string GLAccountNo = "3";
        public const string Date = "4";
        public const string GlobalDimension1Code = "5";
        public const string GlobalDimension2Code = "6";
        public const string Amount = "7";
        public const string BusinessUnitCode = "10";
      }
    }

    public static class GLBudgetName
    {
      public const string Id = "95";

      public static class Fields
      {
        public const string Name = "1";
        public const string Description = "2";
      }
    }

    public static class GLEntry
    {
      public const string Id = "17";

      public static class Fields
      {
        /// <summary>
        /// These numbers differ from GLBudgetEntry: Amount is 17 here and 7 there, the global
        /// dimensions are 23 and 24 against 5 and 6, and BusinessUnitCode is 45 against 10.
        /// </summary>
        public const string GLAccountNo = "3";
        public const string PostingDate = "4";
        public const string Amount = "17";
        public const string GlobalDimension1Code = "23";
        public const string GlobalDimension2Code = "24";
        public const string BusinessUnitCode = "45";
        public const string DebitAmount = "53";
        public const string CreditAmount = "54";
      }
    }
  }
}
