/*
 * Gathers the table numbers, field numbers and table and column name strings that the Nav data
 * code uses to reach specific tables, with one nested static class per table. Tables reached by
 * number expose an Id constant, tables reached by name expose a Name string, and many expose both.
 * Where a table has a NavFields class, each NavFieldInfo repeats a number from its sibling Fields
 * class together with a field name, a type and sometimes a size, so the two classes have to be
 * edited together. TablesWithoutDimensions writes its table numbers as literals instead of using
 * the nested Id constants.
 */
using System.Collections.Generic;

namespace Telrirex.Data.Nav
{
   
    /// <summary>
    /// Nav table information. 
    /// </summary>
    internal static class NavTables
    {
        /// <summary>
        /// Lookup set of table numbers. Each of the twelve entries equals the Id of a nested class
        /// below: Dimension, DefaultDimension, DimensionValue, DimensionSetEntry, AccountingPeriod,
        /// AccountingPeriodGB, and the six Id-only dimension tables 355 to 361. Because the entries
        /// are literals, changing one of those Id constants needs a matching edit here. readonly
        /// fixes only the field reference, so the HashSet contents can still be changed by any code
        /// in the assembly.
        /// </summary>
        public static readonly HashSet<int> TablesWithoutDimensions = new HashSet<int>
        {
            348, // Dimensions 
            352, // Default Dimension: holds values for dimensions based on table
            349, // Dimension Value
            480, // Dimension Set Entry: joins document to based dimension values
            50,  // AccountingPeriod
            10560, // AccountingPeriodGB has Period Type and Period Start Date fields, whereas the base Table only has Period Start.
            355, // Ledger Entry docs: mirroring Glentry dims
            356, // Journal Line Dimension :mirroring Glentry dims 
            357, // Document Dimension : mirroring Glentry dims 
            358, // Production Document Dimension  : mirroring Glentry  dims
            359, // Posted Document Dimension  : mirroring Glentry dims  
            361, // G/L Budget Dimension  : used to map Dim sets for G/l Budgets , again mirroring GL entries
        };

        #region Nested Class: GLAccount

        /// <summary>
        /// Only two columns, No. and Totaling, have NavFieldInfo descriptions. Fields also lists
        /// Name, AccountType, DirectPosting and Indentation, which code can use only as plain
        /// numbers.
        /// </summary>
        public static class GLAccount
        {
            public const int Id = 15;

            /// <summary>
            /// Typed column descriptions. The first NavFieldInfo argument is the field number and
            /// must stay equal to the matching constant in Fields, here 1 and 34.
            /// </summary>
            public static class NavFields
            {
                /// <summary>
                /// Uses the four-argument overload: field number, field name, type, and 20 as the
                /// size of this Code field.
                /// </summary>
                public static readonly NavFieldInfo No = new NavFieldInfo(1, "No.", NavFieldType.Code, 20);
                /// <summary>
                /// Uses the longer overload: number 34, the field name given twice, Text type,
                /// Normal class, 250 as the size, and a trailing true. The number must stay equal
                /// to Fields.Totaling.
                /// </summary>
                public static readonly NavFieldInfo Totaling = new NavFieldInfo(34, "Totaling", "Totaling", NavFieldType.Text, NavFieldClass.Normal, 250, true);
            }

            /// <summary>
            /// Plain integer field numbers for code that does not need type information. No and
            /// Totaling repeat numbers already held inside NavFields, so a change to one needs the
            /// same change in the other.
            /// </summary>
            public static class Fields
            {
                public const int No = 1;
                public const int Name = 2;
                public const int AccountType = 4;
                public const int DirectPosting = 14;
                public const int Indentation = 19;
                public const int Totaling = 34;
            }
        }

        #endregion

        #region Nested Class: AccountingPeriod

        /// <summary>
        /// Base accounting period table, Id 50, which is one of the literals in
        /// TablesWithoutDimensions. Its starting date is field 1, while in AccountingPeriodGB field
        /// 1 is the period type.
        /// </summary>
        public static class AccountingPeriod
        {
            public const int Id = 50;

            public static class NavFields
            {
                /// <summary>
                /// Date and Boolean fields are built with the three-argument overload and no size.
                /// In this file only the Code and Text fields pass one.
                /// </summary>
                public static readonly NavFieldInfo StartingDate = new NavFieldInfo(1, "Starting Date", NavFieldType.Date);
                public static readonly NavFieldInfo NewFiscalYear = new NavFieldInfo(3, "New Fiscal Year", NavFieldType.Boolean);

            }

            /// <summary>
            /// Field 2 is not listed: StartingDate is 1 and NewFiscalYear is 3, the same numbers
            /// passed to the NavFieldInfo entries above.
            /// </summary>
            public static class Fields
            {
                public const int StartingDate = 1;
                public const int NewFiscalYear = 3;
            }
        }
        #endregion

        #region Nested Class: AccountingPeriodGB
        /// <summary>
        /// Its starting date is field 2 and field 1 is an Option, so field numbers are not
        /// interchangeable with AccountingPeriod. Code that reads either table depending on the
        /// database has to switch both the table Id (50 or 10560) and the date field number (1 or
        /// 2).
        /// </summary>
        public static class AccountingPeriodGB
        {
            public const int Id = 10560;

            public static class NavFields
            {
                /// <summary>
                /// The Option field is built like the Date and Boolean fields, without a size
                /// argument.
                /// </summary>
                public static readonly NavFieldInfo PeriodType = new NavFieldInfo(1, "Period Type", NavFieldType.Option);
                public static readonly NavFieldInfo PeriodStart = new NavFieldInfo(2, "Period Start", NavFieldType.Date);

            }

            public static class Fields
            {
                public const int PeriodType = 1;
                public const int PeriodStart = 2;
            }
        }
        #endregion 

        #region Nested Class: Dimension
        /// <summary>
        /// Global/Dimension 1 Filter, 
        /// </summary>
        public static class Dimension
        {
            /// <summary>
            /// Id 348 is also written as a literal in TablesWithoutDimensions.
            /// </summary>
            public const int Id = 348;

            public static class NavFields
            {
                /// <summary>
                /// Declared as Code with size 20, the same as the dimension code columns of
                /// DimensionValue, DefaultDimension and DimensionSetEntry.
                /// </summary>
                public static readonly NavFieldInfo Code = new NavFieldInfo(1, "Code", NavFieldType.Code, 20);
                /// <summary>
                /// Uses the longer overload with Text type, Normal class, size 80 and true. Its
                /// number 3 matches Fields.CodeCaption.
                /// </summary>
                public static readonly NavFieldInfo CodeCaption = new NavFieldInfo(3, "Code Caption", "Code Caption", NavFieldType.Text, NavFieldClass.Normal, 80, true);
            }

            public static class Fields
            {
                public const int Code = 1; // e.g. DEPARTMENT, CUSTOMERGROUP, BRANCH, ...
                public const int Name = 2;
                public const int CodeCaption = 3; // e.g. Global Dimension 1 
                public const int FilterCaption = 4; // e.g. Global Dimension 2 Filter
            }
        }
        #endregion

        #region Nested Class: DimensionValue

        /// <summary>
        /// The Dimension Value table holds all valid values based
        /// on a particular dimension. Note the key is the dimension (e.g. Global Dimension 1) and the code. 
        /// 
        ///   Example : 
        ///    Dimension Code          | Code     | Name 
        ///    --------------------------------------
        ///    GLOBAL DIMENSION 1      |  BRANCH  | Branch Description 
        ///    
        /// </summary>
        public static class DimensionValue
        {
            /// <summary>
            /// Id 349 is one of the literals in TablesWithoutDimensions.
            /// </summary>
            public const int Id = 349;

            public static class NavFields
            {
                /// <summary>
                /// Both key columns are Code fields of size 20, numbered 1 and 2, matching
                /// Fields.DimensionCode and Fields.Code.
                /// </summary>
                public static readonly NavFieldInfo DimensionCode = new NavFieldInfo(1, "Dimension Code", NavFieldType.Code, 20);
                public static readonly NavFieldInfo Code = new NavFieldInfo(2, "Code", NavFieldType.Code, 20);
                /// <summary>
                /// An Integer field, so it is built without a size. Fields also lists Name (3),
                /// Totaling (5) and Indentation (8), which have no NavFieldInfo.
                /// </summary>
                public static readonly NavFieldInfo GlobalDimensionNo = new NavFieldInfo(9, "Global Dimension No.", NavFieldType.Integer);
            }
            public static class Fields
            {
                public const int DimensionCode = 1;
                public const int Code = 2;
                public const int Name = 3;
                public const int Totaling = 5;
                public const int Indentation = 8;
                public const int GlobalDimensionNo = 9;
            }
        }

        #endregion

        #region Nested Class: DefaultDimension

        /// <summary>
        /// Default Dimension table. Holds the default values for each Dimension 
        /// based on a table. For example, table Customer may have a default of
        /// Branch for its default dimension. 
        /// </summary>
        public static class DefaultDimension
        {
            /// <summary>
            /// Id 352 is one of the literals in TablesWithoutDimensions.
            /// </summary>
            public const int Id = 352;

            public static class NavFields
            {
                /// <summary>
                /// Uses the overload whose fourth argument is a NavFieldClass rather than a size.
                /// This Integer column is the only NavFieldInfo in the file built that way.
                /// </summary>
                public static readonly NavFieldInfo TableID = new NavFieldInfo(1, "Table ID", NavFieldType.Integer, NavFieldClass.Normal);
                public static readonly NavFieldInfo No = new NavFieldInfo(2, "No.", NavFieldType.Code, 20);
                public static readonly NavFieldInfo DimensionCode = new NavFieldInfo(3, "Dimension Code", NavFieldType.Code, 20);
            }

            /// <summary>
            /// The numbers 1 to 3 match the three NavFieldInfo entries above one for one.
            /// </summary>
            public static class Fields
            {
                public const int TableID = 1;
                public const int No = 2;
                public const int DimensionCode = 3;
            }
        }
        #endregion

        #region Nested Class: DimensionSetEntry

        /// <summary>
        /// The dimension set entry is a many to many join which holds the default dimensions assigned to documents
        /// in Nav. For example : a Gl Entry may have multiple dimensions with values, such as BRANCH=AUH, DEPARTMENT=SALES, CUSTOMERGROUP=CAT1
        /// Each of those will need an entry in the dimension set entry that references the Gl Entries dimension set id, and the 
        /// dimension code (BRANCH) and dimension value ('AUH')
        /// 
        ///  Doc ID            | DimensionCode             | DimensionValueCode 
        ///  -----------------------------------------------------------------
        ///   GLAC-3           | BRANCH                    | AUH
        ///   GLAC-3           | DEPARTMENT                | SALES
        ///   GLAC-3           | CUSTOMERGROUP             | CAT1
        /// 
        ///   To facilitate the filtering of the documents based on dimension values, we will translation
        ///   Each dimension code 'BRANCH' to global dimension number . 
        ///   if BRANCH=Global dim 1 , then the dim set will have values of BRANCH and Dim Value 'AUH' 
        /// 
        ///                     Global Number
        ///        SELECT ID FROM GLACCOUNT WHERE DIM1 = 'AUH' 
        ///           BECOMES 
        ///                 SELECT ID FROM GLACCOUNT WHERE  DIMSETID IN ( SELECT DIMENSIONSETID FROM DIMSETENTRY WHERE GLOBAL=1 AND VALUE='AUH')  
        ///           OR :  
        ///                 SELECT ID FROM GLACCOUNT WHERE DIMSETID IN (SELECT DIMENSIONSETID FROM DIMSETENTRY WHERE DIMENSIONCODE='BRANCH' AND VALUE='AUH') 
        ///
        ///           or 
        ///             SELECT Distinct GLAC-3.* 
        ///             FROM [DWHTEST_DB1$G_L Entry] AS [GLAC-3] 
        ///             JOIN [DWHTEST_DB1$Dimension Set Entry] DIMSETENTRY ON DIMSETENTRY.[Dimension Set ID]= [GLAC-3].[Dimension Set ID] 
        ///             WHERE DIMSETENTRY.[Dimension Value Code] ='AUH' 
        ///               AND [DimSetEntry.Dimension Code] = 'BRANCH'
        /// 
        ///          For this reason we need to turn the dimension entry to  a common format with the dim set lines  
        ///          Instead of :
        ///              
        ///              Example: 
        ///
        ///                        DocId                     | DimensionCode             | DimensionValueCode 
        ///                        -----------------------------------------------------------------
        ///                         GLAC-3                   | BRANCH                    | AUH
        ///                         GLAC-3                   | DEPARTMENT                | SALES
        ///                         GLAC-3                   | CUSTOMERGROUP             | CAT1
        ///
        ///           Result: 
        ///
        ///             #DIMENSIONSETENTRY 
        ///
        ///               Dim Set No           |  Dimension Code         | Dimension Value Code
        ///               ---------------------------------------------------------------
        ///                   232949           | 9(GLOBAL PARENT ID)     | AUH                |
        ///                   232949           | 8 (GLOBAL PARENT ID)    | SALES              |
        ///                   232949           | 7 (GLOBAL PARENT ID)    | CAT1               |
        ///
        ///              
        /// </summary>
        public static class DimensionSetEntry
        {
            /// <summary>
            /// Id 480 is one of the literals in TablesWithoutDimensions.
            /// </summary>
            public const int Id = 480;

            public static class NavFields
            {
                /// <summary>
                /// Field 1 is the integer set id and fields 2 and 3 are size-20 Code columns for
                /// the dimension code and value. They make up one row of the Dim Set No / Dimension
                /// Code / Dimension Value Code layout in the summary.
                /// </summary>
                public static readonly NavFieldInfo DimensionSetID = new NavFieldInfo(1, "Dimension Set ID", NavFieldType.Integer);
                public static readonly NavFieldInfo DimensionCode = new NavFieldInfo(2, "Dimension Code", NavFieldType.Code, 20);
                public static readonly NavFieldInfo DimensionValueCode = new NavFieldInfo(3, "Dimension Value Code", NavFieldType.Code, 20);
            }

            public static class Fields
            {
                public const int DimensionSetID = 1;
                public const int DimensionCode = 2;
                public const int DimensionValueCode = 3;
            }
        }
        #endregion

        #region Nested Class: BusinessObjectMappings

        /// <summary>
        /// Reached only by the Name string, with no numeric table Id.
        /// </summary>
        public static class BusinessObjectMappings
        {
            public const string Name = "Navigator to Jet Bus Objects";

            public static class Fields
            {
                /// <summary>
                /// These are static int fields rather than const, so they are read at run time and,
                /// unlike the const numbers elsewhere in the file, cannot be used as switch case
                /// labels or attribute arguments.
                /// </summary>
                public static int TableNo = 1;
                public static int FieldNo = 2;
                public static int BusinessObject = 3;
                public static int ObjectType = 4;
            }
        }
        #endregion

        #region Nested Class: TableMetadata

        public static class TableMetadata
        {
            /// <summary>
            /// Both a number and a name are given, so this table can be opened either way.
            /// </summary>
            public const int Id = 2000000136;
            public const string Name = "Table Metadata";

            public static class NavFields
            {
                /// <summary>
                /// Nested scope lets NavFields.Id, Fields.Id and the outer TableMetadata.Id exist
                /// side by side: the outer one is the table number, the other two describe field 1.
                /// Callers must qualify which Id they mean.
                /// </summary>
                public static readonly NavFieldInfo Id = new NavFieldInfo(1, "ID", NavFieldType.Integer);
                public static readonly NavFieldInfo LookupPageId = new NavFieldInfo(5, "Lookup Page ID", NavFieldType.Integer);
                public static readonly NavFieldInfo DrilldownPageId = new NavFieldInfo(6, "Drilldown Page ID", NavFieldType.Integer);
            }

            public static class Fields
            {
                public const int Id = 1;
                public const int LookupPageId = 5; 
                public const int DrilldownPageId = 6;
            }
        }
        #endregion


        #region Nested Class: BusinessUnit

        /// <summary>
        /// Corporation table stores various contact information such as address, 
        /// telephone numbers, fax numbers, and identification numbers;
        /// 
        /// As well as data concerning base currency, information about fiscal year(s) and accounting periods,
        ///  and options for how the company uses the program.
        ///  
        /// Each corporation is stored in a different database.
        /// 
        /// Other business software uses the terms company, business unit.
        /// 
        /// </summary>
        public static class BusinessUnit
        {
            /// <summary>
            /// Only the code column is described, and NavFields and Fields agree that it is field
            /// 1.
            /// </summary>
            public const int Id = 220;

            public static class NavFields
            {
                public static readonly NavFieldInfo Code = new NavFieldInfo(1, "Code", NavFieldType.Code, 20);
            }

            public static class Fields
            {
                public const int Code = 1;
            }
        }
        #endregion



        #region Nested Class: AccessControl
        /// <summary>
        /// The access control table. used to get users logged in to a system
        /// 
        /// </summary>
        public static class AccessControl
        {
            /// <summary>
            /// Reached purely by name strings, with no table Id and no field numbers. The same
            /// holds for NavApp, the three Ndo property tables, Object, TenantPermission, User and
            /// UserProperty.
            /// </summary>
            public const string Name = "Access Control";

            public static class Fields
            {
                /// <summary>
                /// The same column name string also appears in User.Fields and UserProperty.Fields.
                /// </summary>
                public const string UserSecurityId = "User Security ID";
                public const string RoleId = "Role ID";
                public const string CompanyName = "Company Name";
            }
        }
        #endregion
        #region Nested Class: AllObj

        public static class AllObj
        {
            /// <summary>
            /// Reached purely by numbers. Field numbers are given for type, id and name, but no
            /// name strings.
            /// </summary>
            public const int Id = 2000000038;

            public static class Fields
            {
                public const int ObjectType = 1;
                public const int ObjectID = 3;
                public const int ObjectName = 4;
            }
        }
        #endregion
        #region Nested Class: AnalysisView
        /// <summary>
        /// Only one column is listed: the G/L account filter, field 9 of table 363.
        /// </summary>
        public static class AnalysisView
        {
            public const int Id = 363;

            public static class Fields
            {
                public const int GLAccountFilter = 9;
            }
        }
        #endregion
        #region Nested Class: ApplicationObjectMetadata

        /// <summary>
        /// Each column is a nested class pairing its field number with its column name, so callers
        /// can address it either way. The classes are ordered by name, not by number.
        /// </summary>
        public static class ApplicationObjectMetadata
        {
            public const int Id = 2000000207;
            public const string Name = "Application Object Metadata";

            public static class Fields
            {
                public static class Metadata
                {
                    public const int Id = 6;
                    public const string Name = "Metadata";
                }

                public static class MetadataFormat
                {
                    public const int Id = 5;
                    public const string Name = "Metadata Format";
                }

                public static class MetadataHash
                {
                    public const int Id = 12;
                    public const string Name = "Metadata Hash";
                }

                public static class MetadataVersion
                {
                    public const int Id = 9;
                    public const string Name = "Metadata Version";
                }

                public static class ObjectFlags
                {
                    public const int Id = 14;
                    public const string Name = "Object Flags";
                }

                public static class ObjectId
                {
                    public const int Id = 3;
                    public const string Name = "Object ID";
                }

                public static class ObjectName
                {
                    public const int Id = 11;
                    public const string Name = "Object Name";
                }

                public static class ObjectSubtype
                {
                    public const int Id = 10;
                    public const string Name = "Object Subtype";
                }

                public static class ObjectType
                {
                    public const int Id = 2;
                    public const string Name = "Object Type";
                }

                /// <summary>
                /// Referenced by this class name exactly as written. Its Name string is the column
                /// name Package ID and its number is 4.
                /// </summary>
                public static class PacakageId
                {
                    public const int Id = 4;
                    public const string Name = "Package ID";
                }

                public static class RuntimePackageId
                {
                    public const int Id = 1;
                    public const string Name = "Runtime Package ID";
                }

                public static class UserAlCode
                {
                    public const int Id = 8;
                    public const string Name = "User AL Code";
                }

                public static class UserCode
                {
                    public const int Id = 7;
                    public const string Name = "User Code";
                }

                public static class UserCodeHash
                {
                    public const int Id = 13;
                    public const string Name = "User Code Hash";
                }
            }
        }
        #endregion

        #region Nested Class: BusinessObject

        public static class BusinessObject
        {
            /// <summary>
            /// Table numbers 37001000, 37001001 and 37001003 belong to BusinessRuleHeader,
            /// BusinessRuleLine and this class. GLDimensionNo is field 5 here but field 9 on
            /// BusinessRuleLine, so the same name does not give the same number.
            /// </summary>
            public const int Id = 37001003;
            public const string Name = "Business Object";

            public static class Fields
            {
                public const int Code = 1;
                public const int GLDimensionNo = 5;
            }
        }
        #endregion
        #region Nested Class: BusinessRuleHeader

        /// <summary>
        /// Effective date is field 2 here and field 3 on BusinessRuleLine, where field 2 is the
        /// code named BusinessRuleCode. Code that pairs header and line rows has to use the numbers
        /// for each table.
        /// </summary>
        public static class BusinessRuleHeader
        {
            public const int Id = 37001000;
            public const string Name = "Business Rule Header";

            public static class Fields
            {
                public const int Code = 1;
                public const int EffectiveDate = 2;
                public const int Active = 5;
                public const int UserAccess = 10;
                public const int UserID = 160;
            }
        }
        #endregion

        #region Nested Class: Business Rule Line
        /// <summary>
        /// The line carries the business object code at field 5, while the code column of
        /// BusinessObject itself is field 1.
        /// </summary>
        public static class BusinessRuleLine
        {
            public const int Id = 37001001;
            public const string Name = "Business Rule Line";

            public static class Fields
            {
                public const int BusinessRuleType = 1;
                public const int BusinessRuleCode = 2;
                public const int EffectiveDate = 3;
                public const int BusinessObjectCode = 5;
                public const int Filter = 6;
                public const int TableID = 7;
                public const int GLDimensionNo = 9;
            }
        }
        #endregion

        #region Nested Class: ChangeLogEntry

        /// <summary>
        /// Only the entry number and the date-and-time column are listed.
        /// </summary>
        public static class ChangeLogEntry
        {
            public const int Id = 405;

            public static class Fields
            {
                public const int EntryNo = 1;
                public const int DateAndTime = 2;
            }
        }
        #endregion
        #region Nested Class: Company

        /// <summary>
        /// Company table is not supported by all versions of Nav. Only type 3 objects have access to this table. 
        /// 
        /// This pertains on SaaS versions  of Nav but not on premise versions
        /// </summary>
        public static class Company
        {
            /// <summary>
            /// The Name string "Company" is the table name. Fields.Name is a separate nested class
            /// that pairs field number 1 with the column name "Name", which it holds in Value.
            /// </summary>
            public const int Id = 2000000006;
            public const string Name = "Company";

            public static class Fields
            {
                // ReSharper disable once InconsistentNaming
                public static class Name
                {
                    public const int Id = 1;
                    public const string Value = "Name";
                }
            }
        }
        #endregion
        #region Nested Class: Date

        /// <summary>
        /// Both number and name are given; only field 5, the period name, is listed.
        /// </summary>
        public static class Date
        {
            public const int Id = 2000000007;
            public const string Name = "Date";

            public static class Fields
            {
                public const int PeriodName = 5;
            }
        }
        #endregion
        #region Nested Class: Document Dimension

        /// <summary>
        /// An Id-only class with no field constants, like JournalLineDimension,
        /// LedgerEntryDimension, PostedDocumentDimension and ProductionDocumentDimension. All five
        /// numbers, 355 to 359, also appear as literals in TablesWithoutDimensions.
        /// </summary>
        public static class DocumentDimension
        {
            public const int Id = 357;
        }

        #endregion

        #region Nested Class: Field

        /// <summary>
        /// Numbers only. The columns are keyed by TableNo and No, and the relation columns are 21
        /// and 22.
        /// </summary>
        public static class Field
        {
            public const int Id = 2000000041;

            public static class Fields
            {
                public const int TableNo = 1;
                public const int No = 2;
                public const int TableName = 3;
                public const int FieldName = 4;
                public const int Type = 5;
                public const int Len = 6;
                public const int Class = 7;
                public const int Enabled = 8;
                public const int RelationTableNo = 21;
                public const int RelationFieldNo = 22;
            }
        }
        #endregion
        #region Nested Class: GLBudgetDimension

        /// <summary>
        /// Same three-column shape as DimensionSetEntry: entry number, dimension code and dimension
        /// value code at fields 1, 2 and 3. Id 361 is one of the literals in
        /// TablesWithoutDimensions.
        /// </summary>
        public static class GLBudgetDimension
        {
            public const int Id = 361;

            public static class Fields
            {
                public const int EntryNo = 1;
                public const int DimensionCode = 2;
                public const int DimensionValueCode = 3;
            }
        }
        #endregion
        #region Nested Class: GLBudgetEntry

        /// <summary>
        /// Only the entry number column is listed.
        /// </summary>
        public static class GLBudgetEntry
        {
            public const int Id = 96;

            public static class Fields
            {
                public const int EntryNo = 1;
            }
        }
        #endregion
        #region Nested Class: GLEntry

        /// <summary>
        /// Amount is field 17, the same value as the table Id. They are separate constants in
        /// separate scopes, so the same number means different things depending on which one is
        /// used.
        /// </summary>
        public static class GLEntry
        {
            public const int Id = 17;

            public static class Fields
            {
                public const int PostingDate = 4;
                public const int Amount = 17;
            }
        }
        #endregion
        #region Nested Class : InstalledApplication

        /// <summary>
        /// Each column pairs its number with its name. RuntimePackageId is field 1 here, in
        /// ApplicationObjectMetadata and in PublishedApplication. Package ID is field 3 here, 4 in
        /// ApplicationObjectMetadata and 2 in PublishedApplication, so column numbers cannot be
        /// copied between these tables.
        /// </summary>
        public static class InstalledApplication
        {
            public const int Id = 2000000153;
            public const string Name = "Installed Application";

            public static class Fields
            {
                public static class PackageId
                {
                    public const int Id = 3;
                    public const string Name = "Package ID";
                }

                public static class RuntimePackageId
                {
                    public const int Id = 1;
                    public const string Name = "Runtime Package ID";
                }

                public static class TenantId
                {
                    public const int Id = 2;
                    public const string Name = "Tenant ID";
                }
            }
        }

        #endregion
        #region Nested Class: Integer

        /// <summary>
        /// Number and name only; no columns are listed.
        /// </summary>
        public static class Integer
        {
            public const int Id = 2000000026;
            public const string Name = "Integer";
        }

        #endregion
        #region Nested Class: Item

        /// <summary>
        /// Only the lead-time calculation column, field 33, is listed.
        /// </summary>
        public static class Item
        {
            public const int Id = 27;

            public static class Fields
            {
                public const int LeadTimeCalculation = 33;
            }
        }

        #endregion
        #region Nested Class: JobQueueEntry

        /// <summary>
        /// C# names are case-sensitive, so JobQueueEntry.Id (472, the table) and
        /// JobQueueEntry.Fields.ID (1, a column) are different constants.
        /// </summary>
        public static class JobQueueEntry
        {
            public const int Id = 472;

            public static class Fields
            {
                public const int ID = 1;
                public const int RecordIDToProcess = 15;
            }
        }
        #endregion

        #region Nested Class: Journal Line Dimension

        /// <summary>
        /// Id-only class; 356 also appears as a literal in TablesWithoutDimensions.
        /// </summary>
        public static class JournalLineDimension
        {
            public const int Id = 356;
        }

        #endregion

        #region Nested Class: Key

        /// <summary>
        /// Fields.Key is allowed to share the name Key with this class because C# forbids only a
        /// member named like its immediate enclosing type, which here is Fields.
        /// </summary>
        public static class Key
        {
            public const int Id = 2000000063;

            public static class Fields
            {
                public const int TableNo = 1;
                public const int No = 2;
                public const int Key = 4;
                public const int Enabled = 7;
            }
        }
        #endregion
        #region Nested Class: Ledger Entry Dimension

        /// <summary>
        /// Id-only class; 355 also appears as a literal in TablesWithoutDimensions.
        /// </summary>
        public static class LedgerEntryDimension
        {
            public const int Id = 355;
        }

        #endregion

        #region Nested Class: LicenseInformation

        /// <summary>
        /// Lines are keyed by LineNo (1) and carry their content in Text (2).
        /// </summary>
        public static class LicenseInformation
        {
            public const int Id = 2000000040;

            public static class Fields
            {
                public const int LineNo = 1;
                public const int Text = 2;
            }
        }
        #endregion
        #region Nested Class: Media

        /// <summary>
        /// Columns are given as name strings, so Fields.Id is the string "Id" while Media.Id is the
        /// table number. MediaSet, TenantMedia and TenantMediaSet follow the same pattern.
        /// </summary>
        public static class Media
        {
            public const int Id = 2000000181;
            public const string Name = "Media";

            public static class Fields
            {
            
                // systemfields
            public const string Id  = "Id";
                public const string Content = "Content";
            }
        }
        #endregion
        #region Nested Class: MediaSet

        /// <summary>
        /// Table number and name are both given, and its columns are name strings as in Media.
        /// </summary>
        public static class MediaSet
        {
            public const int Id = 2000000180;
            public const string Name = "Media Set";

            public static class Fields
            {
                // systemfields
                public const string Id  = "Id";
                public const string MediaId = "Media Id";
                
            }
        }
        #endregion

        #region Nested Class: NAVAppObjectMetaData

        /// <summary>
        /// Mixes three styles. Some columns are number-and-name classes, MetadataFormat and
        /// ObjectSubType carry only a name, and UserCode and UserALCode are plain strings directly
        /// on Fields. Metadata is field 5 here but 6 in ApplicationObjectMetadata and 9 in
        /// ObjectMetaData. ObjectId is 3 here and in ApplicationObjectMetadata, but 6 in
        /// ObjectMetaData.
        /// </summary>
        public static class NAVAppObjectMetaData
        {
            public const int Id = 2000000150;
            public const string Name = "NAV App Object Metadata";

            public static class Fields
            {
                public static class AppPackageId
                {
                    public const int Id = 1;
                    public const string Name = "App Package ID";
                }

                public static class Metadata
                {
                    public const int Id = 5;
                    public const string Name = "Metadata";
                }

                /// <summary>
                /// Only a name is given, so these constants can address this column by name but not
                /// by number.
                /// </summary>
                public static class MetadataFormat
                {
                    // ReSharper disable once InconsistentNaming
                    public const string Name = "Metadata Format";
                }

                public static class ObjectId
                {
                    public const int Id = 3;
                    public const string Name = "Object ID";
                }

                public static class ObjectSubType
                {
                    // ReSharper disable once InconsistentNaming
                    public const string Name = "Object Subtype";
                }

                public static class ObjectType
                {
                    public const int Id = 2;
                    public const string Name = "Object Type";
                }

                /// <summary>
                /// Plain strings placed directly on Fields, unlike the nested-class columns above,
                /// so they are referenced as Fields.UserCode rather than Fields.UserCode.Name.
                /// </summary>
                public const string UserCode = "User Code";
                public const string UserALCode = "User AL Code";
            }
        }
        #endregion
        #region Nested Class: NAVAppTenantApp

        /// <summary>
        /// TenantId is field 1 and AppPackageID field 2 here, whereas InstalledApplication has
        /// RuntimePackageId at 1 and TenantId at 2.
        /// </summary>
        public static class NAVAppTenantApp
        {
            public const int Id = 2000000151;
            public const string Name = "NAV App Tenant App";

            public static class Fields
            {
                public static class AppPackageID
                {
                    public const int Id = 2;
                    public const string Name = "App Package ID";
                }

                public static class TenantId
                {
                    public const int Id = 1;
                    public const string Name = "Tenant ID";
                }
            }
        }
        #endregion
        #region Nested Class: NavApp

        /// <summary>
        /// Reached by name only: its ID and Package ID columns carry name strings and no numbers.
        /// </summary>
        public static class NavApp
        {
            public const string Name = "Nav App";

            public static class Fields
            {
                public static class ID
                {
                    public const string Name = "ID";
                }

                public static class PackageId
                {
                    public const string Name = "Package ID";
                }
            }
        }
        #endregion

        #region Nested Class: NdoDbProperty

        /// <summary>
        /// NdoDbProperty, NdoSrvProperty and NdoTenantProperty are all named with a "$ndo$" prefix
        /// and all expose a lowercase license column. Only the tenant variant adds tenantid.
        /// </summary>
        public static class NdoDbProperty
        {
            public const string Name = "$ndo$dbproperty";

            public static class Fields
            {
                public const string License = "license";
            }
        }
        #endregion
        #region Nested Class: NdoSrvProperty

        public static class NdoSrvProperty
        {
            public const string Name = "$ndo$srvproperty";

            public static class Fields
            {
                public const string License = "license";
            }
        }
        #endregion
        #region Nested Class: NdoTenantProperty

        /// <summary>
        /// Same license column name as the other two property tables, plus tenantid.
        /// </summary>
        public static class NdoTenantProperty
        {
            public const string Name = "$ndo$tenantproperty";

            public static class Fields
            {
                public const string License = "license";
                public const string TenantId = "tenantid";
            }
        }
        #endregion
        #region Nested Class: Object

        /// <summary>
        /// Inside NavTables an unqualified Object refers to this nested class rather than
        /// System.Object; the object keyword is not affected. Object.Name is the table name
        /// "Object", while Fields.Name is the column name "Name".
        /// </summary>
        public static class Object
        {
            public const string Name = "Object";

            public static class Fields
            {
                public const string Type = "Type";
                public const string CompanyName = "Company Name";
                public const string ID = "ID";
                public const string Name = "Name";
                public const string Compiled = "Compiled";
            }
        }
        #endregion

        #region Nested Class: ObjectMetaData

        /// <summary>
        /// Each column pairs its number with its name: Metadata 9, ObjectId 6, ObjectType 3.
        /// UserALCode and UserCode carry names only.
        /// </summary>
        public static class ObjectMetaData
        {
            public const int Id = 2000000071;
            public const string Name = "Object Metadata";

            public static class Fields
            {
                public static class Metadata
                {
                    public const int Id = 9;
                    public const string Name = "Metadata";
                }

                public static class ObjectId
                {
                    public const int Id = 6;
                    public const string Name = "Object ID";
                }

                public static class ObjectType
                {
                    public const int Id = 3;
                    public const string Name = "Object Type";
                }

                public static class UserALCode
                {
                    // ReSharper disable once InconsistentNaming
                    public const string Name = "User AL Code";
                }

                public static class UserCode
                {
                    public const string Name = "User Code";
                }
            }
        }
        #endregion
        #region Nested Class: Permission

        /// <summary>
        /// Both a table number and a name are given, but most columns are name strings. Only
        /// SecurityFilter also carries a number, 11. TenantPermission repeats these column names,
        /// adds App ID, and has no numbers at all.
        /// </summary>
        public static class Permission
        {
            public const int Id = 2000000005;
            public const string Name = "Permission";

            public static class Fields
            {
                public const string RoleId = "Role ID";
                public const string ObjectType = "Object Type";
                public const string ObjectId = "Object ID";
                public const string ReadPermission = "Read Permission";


                public static class SecurityFilter
                {
                    public const int Id = 11;
                    public const string Name = "Security Filter";
                }
            }
        }
        #endregion
        #region Nested Class: Posted Document Dimension

        /// <summary>
        /// Posted Purchase Documents , cr memos , VAT etc .  
        /// </summary>
        public static class PostedDocumentDimension
        {
            public const int Id = 359;
        }

        #endregion
        #region Nested Class: Production Document Dimension

        public static class ProductionDocumentDimension
        {
            public const int Id = 358;
        }

        #endregion
        #region Nested Class: PublishedApplication

        /// <summary>
        /// Each column is a nested class pairing its number with its name, ordered by class name
        /// rather than by number.
        /// </summary>
        public static class PublishedApplication
        {
            public const int Id = 2000000206;
            public const string Name = "Published Application";

            public static class Fields
            {
                public static class ApplicationInsightsKey
                {
                    public const int Id = 26;
                    public const string Name = "Application Insights Key";
                }

                public static class Blob
                {
                    public const int Id = 21;
                    public const string Name = "Blob";
                }

                public static class Brief
                {
                    public const int Id = 13;
                    public const string Name = "Brief";
                }

                public static class ContentHash
                {
                    public const int Id = 23;
                    public const string Name = "Content Hash";
                }

                public static class Description
                {
                    public const int Id = 14;
                    public const string Name = "Description";
                }

                public static class Eula
                {
                    public const int Id = 16;
                    // ReSharper disable once InconsistentNaming
                    public const string Name = "EULA";
                }

                public static class Help
                {
                    public const int Id = 18;
                    public const string Name = "Help";
                }

                // ReSharper disable once InconsistentNaming
                public static class Id
                {
                    /// <summary>
                    /// Called IdId because C# forbids a member with the same name as its
                    /// immediately enclosing type, here the class Id. Its column name is "ID" and
                    /// its number is 3.
                    /// </summary>
                    public const int IdId = 3;
                    // ReSharper disable once InconsistentNaming
                    public const string Name = "ID";
                }

                public static class Logo
                {
                    public const int Id = 19;
                    public const string Name = "Logo";
                }

                // ReSharper disable once InconsistentNaming
                public static class Name
                {
                    /// <summary>
                    /// The member holding the column name is called NameName for the same reason as
                    /// IdId: the enclosing class is named Name.
                    /// </summary>
                    public const int Id = 4;
                    public const string NameName = "Name";
                }

                public static class PackageHash
                {
                    public const int Id = 25;
                    public const string Name = "Package Hash";
                }

                public static class PackageId
                {
                    public const int Id = 2;
                    public const string Name = "Package ID";
                }

                public static class PackageType
                {
                    public const int Id = 10;
                    public const string Name = "Package Type";
                }

                public static class PrivacyStatement
                {
                    public const int Id = 15;
                    public const string Name = "Privacy Statement";
                }

                public static class PublishedAs
                {
                    public const int Id = 11;
                    public const string Name = "Published As";
                }

                public static class Publisher
                {
                    public const int Id = 5;
                    public const string Name = "Publisher";
                }

                public static class RuntimePackageId
                {
                    public const int Id = 1;
                    public const string Name = "Runtime Package ID";
                }

                public static class Screenshots
                {
                    public const int Id = 20;
                    public const string Name = "Screenshots";
                }

                public static class ShowMyCode
                {
                    public const int Id = 24;
                    public const string Name = "Show My Code";
                }

                public static class Symbols
                {
                    public const int Id = 22;
                    public const string Name = "Symbols";
                }

                public static class TenantId
                {
                    public const int Id = 12;
                    public const string Name = "Tenant ID";
                }

                public static class Url
                {
                    public const int Id = 17;
                    public const string Name = "Url";
                }

                /// <summary>
                /// The four version parts are numbered 6 for major, 7 for minor, 8 for build and 9
                /// for revision, so ordering by number gives major, minor, build, revision.
                /// </summary>
                public static class VersionBuild
                {
                    public const int Id = 8;
                    public const string Name = "Version Build";
                }

                public static class VersionMajor
                {
                    public const int Id = 6;
                    public const string Name = "Version Major";
                }

                public static class VersionMinor
                {
                    public const int Id = 7;
                    public const string Name = "Version Minor";
                }

                public static class VersionRevision
                {
                    public const int Id = 9;
                    public const string Name = "Version Revision";
                }
            }
        }
        #endregion

        #region Nested Class: Session

        /// <summary>
        /// Only the login time (5) and idle time (29) columns are listed.
        /// </summary>
        public static class Session
        {
            public const int Id = 2000000009;

            public static class Fields
            {
                public const int LoginTime = 5;
                public const int IdleTime = 29;
            }
        }
        #endregion
        #region Nested Class: TableInformation

        /// <summary>
        /// Rows are identified by company name (1) and table number (2), and the record count is
        /// field 4.
        /// </summary>
        public static class TableInformation
        {
            public const int Id = 2000000028;

            public static class Fields
            {
                public const int CompanyName = 1;
                public const int TableNo = 2;
                public const int NoOfRecords = 4;
            }
        }
        #endregion

        #region Nested Class: TenantMedia

        /// <summary>
        /// Columns are name strings, so Fields.Id is the string "Id" and TenantMedia.Id is the
        /// table number.
        /// </summary>
        public static class TenantMedia
        {
            public const int Id = 2000000184;
            public const string Name = "Tenant Media";

            public static class Fields
            {
                public const  string Id = "Id";
                public const  string Content = "Content";
            }
        }
        #endregion
        #region Nested Class: TenantMediaSet

        public static class TenantMediaSet
        {
            public const int Id = 2000000183;
            public const string Name = "Tenant Media Set";

            public static class Fields
            {
                public const  string Id = "Id";
                public const  string MediaId = "Media Id";
            }
        }
        #endregion

        /// <summary>
        /// Sits outside any region and has no numbers. Its Role ID, Object Type, Object ID, Read
        /// Permission and Security Filter strings equal those in Permission.Fields, and App ID is
        /// extra.
        /// </summary>
        public static class TenantPermission
        {
            public const string Name = "Tenant Permission";

            public static class Fields
            {
                public const  string SecurityFilter = "Security Filter";
                public const  string RoleId = "Role ID";
                public const  string ObjectType = "Object Type";
                public const  string ObjectId = "Object ID";
                public const  string ReadPermission = "Read Permission";
                public const  string AppId = "App ID";
            }
        }
        #region Nested Class: User

        /// <summary>
        /// Reached by name only; its User Security ID column name matches AccessControl and
        /// UserProperty.
        /// </summary>
        public static class User
        {
            public const string Name = "User";

            public static class Fields
            {
                public const string UserSecurityId = "User Security ID";
                public const string WindowsSecurityId = "Windows Security ID";
                public const string UserName = "User Name";
                public const string LicenseType = "License Type";
            }
        }
        #endregion

        #region Nested Class: UserProperty

        /// <summary>
        /// Reached by name only; rows carry the same User Security ID column name as User.
        /// </summary>
        public static class UserProperty
        {
            public const string Name = "User Property";

            public static class Fields
            {
                public const string UserSecurityId = "User Security ID";
                public const string Password = "Password";
            }
        }
        #endregion
        #region Nested Class: UserSetup

        /// <summary>
        /// Table 91 is given by number with integer column numbers.
        /// </summary>
        public static class UserSetup
        {
            public const int Id = 91;

            public static class Fields
            {
                public const int UserID = 1;

                /// <summary>
                /// Field numbers 37001003 and 37001006 are numerically in the same block as the
                /// BusinessObject and BusinessRule table numbers, but here they are column numbers
                /// of table 91, not table numbers.
                /// </summary>
                public const int UserLevelCode = 37001003;
                public const int UserGroupCode = 37001006;
            }
        }
        #endregion
    }
}
