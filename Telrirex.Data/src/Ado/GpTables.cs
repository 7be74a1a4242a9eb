/*
 * Holds table and column codes as string constants, one nested class per table, each with an Id
 * and, for all but one, a Fields class of column codes. The codes repeated across classes, such as
 * ACTINDX, YEAR1, PERIODID, BUDGETID and ACCATNUM, are the columns those tables have in common and
 * can be matched on. Constant names and codes do not always pair the same way: one code can appear
 * under different names in different classes.
 */
namespace Telrirex.Data.Ado
{
    /// <summary>
    /// Contains the names of Great Plains tables, fields and queries
    /// </summary>
    internal static class GpTables
    {
        /// <summary>
        /// Paired with UnpostedTransactionWorkAmounts below, and JRNENTRY is the only column the
        /// two classes share.
        /// </summary>
        internal static class UnpostedTransactionWork
        {
            public const string Id = "GL10000";

            public static class Fields
            {
                public const string JournalEntry = "JRNENTRY";
                /// <summary>
                /// The amounts class lists no date column, so limiting amount rows by date has to
                /// go through JRNENTRY and this table.
                /// </summary>
                public const string TransactionDate = "TRXDATE";
            }
        }
        internal static class UnpostedTransactionWorkAmounts
        {
            public const string Id = "GL10001";

            public static class Fields
            {
                public const string JournalEntry = "JRNENTRY";
                /// <summary>
                /// ACTINDX recurs in the transaction, summary, budget and account classes, so it is
                /// the column that connects amount rows to AccountMaster and AccountIndexMaster.
                /// </summary>
                public const string AccountIndex = "ACTINDX";
                public const string DebitAmount = "DEBITAMT";
                public const string CreditAmount = "CRDTAMNT";
            }
        }
        /// <summary>
        /// Unlike OpenGLTransaction, this class lists no JRNENTRY, Reference, Description or
        /// originating and currency columns.
        /// </summary>
        internal static class HistoricalGLTransaction
        {
            public const string Id = "GL30000";

            public static class Fields
            {
                public const string DebitAmount = "DEBITAMT";
                public const string CreditAmount = "CRDTAMNT";
                public const string AccountIndex = "ACTINDX";
                public const string TransactionDate = "TRXDATE";
                public const string SourceDocument = "SOURCDOC";
            }
        }
        /// <summary>
        /// The widest field list here, and it is the only class that carries the Originating* and
        /// CurrencyId/ExchangeRate codes.
        /// </summary>
        internal static class OpenGLTransaction
        {
            public const string Id = "GL20000";

            public static class Fields
            {
                public const string JournalEntry = "JRNENTRY";
                public const string Reference = "REFRENCE";
                public const string Description = "DSCRIPTN";
                public const string DebitAmount = "DEBITAMT";
                public const string CreditAmount = "CRDTAMNT";
                public const string AccountIndex = "ACTINDX";
                public const string TransactionDate = "TRXDATE";
                public const string SourceDocument = "SOURCDOC";
                public const string OriginatingDocumentNumber = "ORDOCNUM";
                public const string OriginatingMasterId = "ORMSTRID";
                public const string OriginatingMasterName = "ORMSTRNM";  
                public const string CurrencyId = "CURNCYID";
                public const string ExchangeRate = "XCHGRATE";
                public const string OriginatingDebitAmount = "ORDBTAMT";
                public const string OriginatingCreditAmount = "ORCRDAMT";
            }
        }
        internal static class OpenGLSummary
        {
            public const string Id = "GL10110";

            public static class Fields
            {
                public const string PeriodBalance = "PERDBLNC";
                public const string AccountIndex = "ACTINDX";
                /// <summary>
                /// YEAR1 is also the year code in BudgetMaster, BudgetSummary, PeriodHeader and
                /// PeriodMaster, and PERIODID recurs in BudgetSummary and PeriodMaster, so these
                /// tables line up on year and period.
                /// </summary>
                public const string Year = "YEAR1";
                public const string PeriodId = "PERIODID";
                public const string DebitAmount = "DEBITAMT";
                public const string CreditAmount = "CRDTAMNT";
                /// <summary>
                /// Only four account-number codes appear here, while AccountIndexMaster lists ten
                /// under the names AccountSegment1 to AccountSegment10.
                /// </summary>
                public const string AccountNumber1 = "ACTNUMBR_1";
                public const string AccountNumber2 = "ACTNUMBR_2";
                public const string AccountNumber3 = "ACTNUMBR_3";
                public const string AccountNumber4 = "ACTNUMBR_4";
                public const string AccountCategoryNumber = "ACCATNUM";
                public const string DexRowId = "DEX_ROW_ID";
            }
        }
        /// <summary>
        /// Same Fields list, code for code, as OpenGLSummary, so a column list built for one table
        /// works on the other once Id is swapped.
        /// </summary>
        internal static class HistoricalGLSummary
        {
            public const string Id = "GL10111";

            public static class Fields
            {
                public const string PeriodBalance = "PERDBLNC";
                public const string AccountIndex = "ACTINDX";
                public const string Year = "YEAR1";
                public const string PeriodId = "PERIODID";
                public const string DebitAmount = "DEBITAMT";
                public const string CreditAmount = "CRDTAMNT";
                public const string AccountNumber1 = "ACTNUMBR_1";
                public const string AccountNumber2 = "ACTNUMBR_2";
                public const string AccountNumber3 = "ACTNUMBR_3";
                public const string AccountNumber4 = "ACTNUMBR_4";
                public const string AccountCategoryNumber = "ACCATNUM";
                public const string DexRowId = "DEX_ROW_ID";
            }
        }
        /// <summary>
        /// ACCATNUM is named AccountCategory here and in CategoryMaster, but AccountCategoryNumber
        /// in the two summary classes.
        /// </summary>
        internal static class AccountMaster
        {
            public const string Id = "GL00100";

            public static class Fields
            {
                public const string AccountIndex = "ACTINDX";
                public const string PostingType = "PSTNGTYP";
                public const string AccountCategory = "ACCATNUM";
                public const string AccountDescription = "ACTDESCR";
                public const string AccountType = "ACCTTYPE";
            }
        }
        internal static class CategoryMaster
        {
            public const string Id = "GL00102";

            public static class Fields
            {
                public const string AccountCategory = "ACCATNUM";
                public const string CategoryDescription = "ACCATDSC";
            }
        }
        internal static class AccountIndexMaster
        {
            public const string Id = "GL00105";

            public static class Fields
            {
                public const string AccountNumber = "ACTNUMST";
                public const string AccountIndex = "ACTINDX";
                public const string AccountSegment1 = "ACTNUMBR_1";
                public const string AccountSegment2 = "ACTNUMBR_2";
                public const string AccountSegment3 = "ACTNUMBR_3";
                public const string AccountSegment4 = "ACTNUMBR_4";
                public const string AccountSegment5 = "ACTNUMBR_5";
                public const string AccountSegment6 = "ACTNUMBR_6";
                public const string AccountSegment7 = "ACTNUMBR_7";
                public const string AccountSegment8 = "ACTNUMBR_8";
                public const string AccountSegment9 = "ACTNUMBR_9";
                public const string AccountSegment10 = "ACTNUMBR_10";
            }
        }
        /// <summary>
        /// BudgetMaster and BudgetSummary share BUDGETID and YEAR1; only the summary carries
        /// account, period and amount codes.
        /// </summary>
        internal static class BudgetMaster
        {
            public const string Id = "GL00200";

            public static class Fields
            {
                public const string BudgetId = "BUDGETID";
                public const string BudgetDescription = "BUDCOMNT";
                public const string Year = "YEAR1";
            }
        }
        internal static class BudgetSummary
        {
            public const string Id = "GL00201";

            public static class Fields
            {
                public const string BudgetId = "BUDGETID";
                public const string BudgetAmount = "BUDGETAMT";
                public const string AccountIndex = "ACTINDX";
                public const string PeriodId = "PERIODID";
                public const string Year = "YEAR1";
            }
        }
        /// <summary>
        /// PeriodHeader has year-level first and last day codes, while PeriodMaster adds SERIES and
        /// PERIODID with their own start and end codes.
        /// </summary>
        internal static class PeriodHeader
        {
            public const string Id = "SY40101";

            public static class Fields
            {
                public const string Year = "YEAR1";
                public const string IsHistoryYear = "HISTORYR";
                public const string FirstFiscalDay = "FSTFSCDY";
                public const string LastFiscalDay = "LSTFSCDY";
            }
        }
        internal static class PeriodMaster
        {
            public const string Id = "SY40100";

            public static class Fields
            {
                public const string Year = "YEAR1";
                public const string Series = "SERIES";
                public const string PeriodId = "PERIODID";
                public const string PeriodStart = "PERIODDT";
                public const string PeriodEnd = "PERDENDT";
            }
        }
        internal static class AccountSegmentDescription
        {
            public const string Id = "GL40200";

            public static class Fields
            {
                public const string SegmentNumber = "SGMTNUMB";
                public const string SegmentId = "SGMNTID";
                public const string Description = "DSCRIPTN";
            }
        }
        /// <summary>
        /// Unlike the other Ids, this is a plain word rather than a table code, and the class has
        /// no Fields.
        /// </summary>
        internal static class Transactions
        {
            public const string Id = "Transactions";
        }
        /// <summary>
        /// POSTED and GLTABLE appear in no other class here, and this Id is also a plain word like
        /// Transactions.
        /// </summary>
        internal static class Summary
        {
            public const string Id = "Summary";

            public static class Fields
            {
                public const string Posted = "POSTED";
                public const string Table = "GLTABLE";
            }
        }        
    }
}
