/*
 * Loads a drilldown grid's rows from a cube data source into the Data table.
 * FillDataFromDataSource handles a CubeValue query first with a data reader, whose result columns
 * become the table's columns. It falls back to schema-built columns when that reader fails with an
 * AdomdErrorResponseException, and it always uses them for other query types: RetrieveNf adds one
 * key value and everything else reads a cell set. Every row goes through TryAddNewRow, which holds
 * the lock on Data and skips rows whose primary-key values are already present. Failures clear
 * Data and are stored in Error instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using Microsoft.AnalysisServices.AdomdClient;

namespace Telrirex.Drilldown.ViewModels
{
   [System.Reflection.Obfuscation(Exclude = true)]
   class CubeGridDrilldownViewModel : JetDataSourceGridDrilldownViewModelBase
   {
      public CubeGridDrilldownViewModel(QueryInfo query, CubeDataSource dataSource, string companyName)
         : base(query, dataSource, companyName)
      {
      }

      /// <summary>
      /// The attribute lets the catch below also receive corrupted-state exceptions such as access
      /// violations, which .NET Framework otherwise does not deliver to managed catch clauses.
      /// </summary>
      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected override void FillDataFromDataSource()
      {
         try
         {
            int dimensionQueryRecordCount;
            // The block below runs for non-CubeValue queries, or when the reader path returns
            // false, which happens only when opening the reader throws
            // AdomdErrorResponseException.
            if (Query.QueryType != QueryTypes.CubeValue || !TryQueryCubeValueRecordData(out dimensionQueryRecordCount))
            {
               var queryFields = AddDataColumns();
               dimensionQueryRecordCount = (Query.QueryType == QueryTypes.RetrieveNf) ? QueryNFData() : QueryRecordData(queryFields);
            }

            // Errors caught inside the query helpers never reach the catch below, so in those
            // cases RecordCount is still assigned, with the value zero.
            this.RecordCount = dimensionQueryRecordCount;
         }
         catch (Exception e)
         {
            lock(this.Data)
            {
               this.Data.Clear();
            }
            this.Error = e;
         }
      }

      /// <summary>
      /// Resolves each name in Query.Fields against the query table's schema fields, keeping query
      /// order. Unknown names are skipped, an unknown table gives an empty list, and a field that
      /// is not a CubeMemberInfo makes the cast throw.
      /// </summary>
      private IEnumerable<CubeMemberInfo> GetQueryFields()
      {
         TableInfo table;
         var queryFields = new List<CubeMemberInfo>();
         if (this.DataSource.Schema.Tables.TryGetSchemaObject(this.Query.Table, out table))
         {
            this.Query.Fields.ForEach(field =>
              {
                 FieldInfo schemaField;
                 if (table.Fields.TryGetSchemaObject(field, out schemaField))
                 {
                    queryFields.Add((CubeMemberInfo)schemaField);
                 }
              });
         }
         return queryFields;
      }

      /// <summary>
      /// Builds the row for position i of axis 1. A measure takes the cell at column measureIndex
      /// of that row, with null turned into 0. Any other field takes the caption of the next member
      /// at that position and advances dimensionIndex. For example, fields [dimension A, measure M,
      /// dimension B] at i = 2 give [Members[0].Caption, Cells[measureIndex, 2] or 0,
      /// Members[1].Caption].
      /// </summary>
      private object[] GetCellValues(CellSet cellSet, CubeMemberInfo[] queryFields, int i, int measureIndex, ref int dimensionIndex)
      {
         var values = new object[queryFields.GetLength(0)];
         for (var j = 0; j < queryFields.GetLength(0); j++)
         {
            if (queryFields[j].MemberType == Services.Shared.Models.MemberType.Measure)
            {
               var cellValue = cellSet.Cells[measureIndex, i].Value;
               values[j] = cellValue ?? 0;
            }
            else
            {
               values[j] = cellSet.Axes[1].Positions[i].Members[dimensionIndex++].Caption;
            }
         }
         return values;
      }

      /// <summary>
      /// Adds one nullable column per resolved field, named by caption, typed double for measures
      /// and string otherwise. The first 32 columns become the composite primary key, so with 40
      /// fields the last 8 are unkeyed. The fields are returned in column order because
      /// GetCellValues fills rows by position.
      /// </summary>
      private CubeMemberInfo[] AddDataColumns()
      {
         var primaryKeyCount = 0;
         DataColumn[] primaryKeyColumns;
         var primaryKeys = new List<DataColumn>();
         var queryFields = GetQueryFields().ToArray();
         foreach (var queryField in queryFields)
         {
            var columnType = queryField.MemberType == Services.Shared.Models.MemberType.Measure ? typeof(double) : typeof(string);
            var column = new DataColumn(queryField.Caption, columnType) { AllowDBNull = true };
            lock (Data)
            {
               this.Data.Columns.Add(column);
            }

            if (primaryKeyCount++ < 32)
            {
               primaryKeys.Add(column);
            }
         }
         primaryKeyColumns = primaryKeys.ToArray();

         lock (Data)
         {
            this.Data.PrimaryKey = primaryKeyColumns;
         }
         return queryFields;
      }

      /// <summary>
      /// Reader variant that types each column with GetFieldType and names it from the first column
      /// of the matching schema-table row, again keying at most the first 32.
      /// </summary>
      private void AddDataColumns(AdomdDataReader reader)
      {
         var schema = reader.GetSchemaTable();

         var primaryKeyCount = 0;
         DataColumn[] primaryKeyColumns;
         var primaryKeys = new List<DataColumn>();

         for (var i = 0; i < reader.FieldCount; i++)
         {
            var fieldType = reader.GetFieldType(i);
            var column = new DataColumn(schema.Rows[i][0] as string, fieldType) { AllowDBNull = true };
            lock (Data)
            {
               this.Data.Columns.Add(column);
            }

            // Limit to 32 columns because too many and it can break the UI
            if (i < 32)
            {
               primaryKeys.Add(column);
            }
         }
         primaryKeyColumns = primaryKeys.ToArray();

         lock (Data)
         {
            this.Data.PrimaryKey = primaryKeyColumns;
         }
      }

      /// <summary>
      /// Sets ResultType to Cube before ExecuteQuery, whose result becomes the command text, then
      /// reads a cell set. A failure while adding rows cancels the command, clears Data, sets Error
      /// and returns 0. A failure in ExecuteCellSet itself propagates to FillDataFromDataSource.
      /// </summary>
      private int QueryRecordData(CubeMemberInfo[] queryFields)
      {
         var recordCount = 0;
         this.Query.ResultType = ResultTypes.Cube;
         TableInfo table;
         if (DataSource.Schema.Tables.TryGetSchemaObject(Query.Table, out table))
         {
            var queryText = DataSource.ExecuteQuery(Query) as string;

            using (var command = ((CubeDataSource)DataSource).CreateCommand() as AdomdCommand)
            {
               command.CommandText = queryText;
               var cellSet = command.ExecuteCellSet();
               try
               {
                  recordCount = AddRecordData(cellSet, queryFields);
               }
               catch (Exception ex)
               {
                  command.Cancel();
                  lock (this.Data)
                  {
                     this.Data.Clear();
                  }
                  this.Error = ex;
               }
            }
         }

         return recordCount;
      }

      /// <summary>
      /// Returns false only when ExecuteReader throws AdomdErrorResponseException, which sends the
      /// caller to the cell-set path with Error already set. Other ExecuteReader exceptions
      /// propagate. Failures while building columns or rows clear Data and set Error but still
      /// return true, and so does an unknown table, with recordCount 0.
      /// </summary>
      private bool TryQueryCubeValueRecordData(out int recordCount)
      {
         recordCount = 0;
         this.Query.ResultType = ResultTypes.DataReader;
         TableInfo table;
         if (DataSource.Schema.Tables.TryGetSchemaObject(Query.Table, out table))
         {
            var queryText = DataSource.ExecuteQuery(Query) as string;

            using (var command = ((CubeDataSource)DataSource).CreateCommand() as AdomdCommand)
            {
               command.CommandText = queryText;
               AdomdDataReader reader = null;
               try
               {
                  reader = command.ExecuteReader();
               }
               catch (AdomdErrorResponseException memberNotFoundInCubeException)
               {
                  command.Cancel();
                  Error = memberNotFoundInCubeException;
                  return false;
               }
               try
               {
                  AddDataColumns(reader);
                  recordCount = AddCubeValueRecordData(reader);
               }
               catch (Exception ex)
               {
                  lock (this.Data)
                  {
                     this.Data.Clear();
                  }
                  this.Error = ex;
               }
            }
         }

         return true;
      }

      private int AddCubeValueRecordData(AdomdDataReader reader)
      {
         int count = 0;
         while (reader.Read())
         {
            object[] data = new object[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
               data[i] = reader.GetValue(i) ?? string.Empty;
            }
            if (this.TryAddNewRow(data)) { count++; }
         }
         return count;
      }

      /// <summary>
      /// A CubeValue cell set yields one row holding only the first cell. The result is 1 even when
      /// that row was a duplicate and was not added.
      /// </summary>
      private int AddCubeValueRecordData(CellSet cellSet)
      {
         TryAddNewRow(new object[] { cellSet.Cells[0].Value });
         return 1;
      }

      /// <summary>
      /// Produces one row per position on axis 1. dimensionIndex restarts at 0 for each row, and
      /// measures always read cell column 0.
      /// </summary>
      private int AddRecordData(CellSet cellSet, CubeMemberInfo[] queryFields)
      {
         if (this.Query.QueryType == QueryTypes.CubeValue)
         {
            return AddCubeValueRecordData(cellSet);
         }
         var recordCount = 0;
         for (var i = 0; i < cellSet.Axes[1].Positions.Count; i++)
         {
            var dimensionIndex = 0;
            var measureIndex = 0;
            var cellValues = GetCellValues(cellSet, queryFields, i, measureIndex, ref dimensionIndex);

            if (TryAddNewRow(cellValues)) { recordCount++; }
         }

         return recordCount;
      }

      /// <summary>
      /// Finds the first key field whose id equals the first query field or that field's level
      /// name, then adds a single row holding that key's Value. For key ids [Year, Month, Day] and
      /// level name Month, keyNumber is 1. With no match, keyNumber equals the key field count and
      /// the lookup below indexes past the end.
      /// </summary>
      private int QueryNFData()
      {
         var recordCount = 0;
         var levelName = GetKeyLevelName();
         var keyNumber = 0;
         foreach (var field in this.Query.Key.Fields.Select(keyField => keyField.Id))
         {
            if (field == this.Query.Fields[0])
            {
               break;
            }
            if (field == levelName)
            {
               break;
            }
            keyNumber++;
         }

         var systemMember = this.Query.Key.Fields[keyNumber].Value;


         if (TryAddNewRow(new object[] { systemMember }))
         {
            recordCount++;
         }
         return recordCount;
      }

      /// <summary>
      /// Returns the Name of the schema level holding the first query field, or an empty string
      /// when the table or field is unknown. Query.Fields must not be empty.
      /// </summary>
      private string GetKeyLevelName()
      {
         var levelName = string.Empty;
         TableInfo table;
         FieldInfo schemaField;
         if (this.DataSource.Schema.Tables.TryGetSchemaObject(this.Query.Table, out table)
            && table.Fields.TryGetSchemaObject(this.Query.Fields[0], out schemaField))
         {
            var member = (CubeMemberInfo) schemaField;
            levelName = ((CubeDataSourceSchema) DataSource.Schema).FindLevel(member).Name;
         }

         return levelName;
      }

      /// <summary>
      /// Values pass through the base's NormalizeDecimalValues and are then copied by position, so
      /// rowData may not be longer than the column list. The row is added only when Rows.Contains,
      /// which needs PrimaryKey set, finds no row with the same key values.
      /// </summary>
      private bool TryAddNewRow(object[] rowData)
      {
         lock (this.Data)
         {
            var newRow = this.Data.NewRow();
            NormalizeDecimalValues(rowData);
            for (var i = 0; i <= (rowData.Length - 1); i++)
            {
               newRow[i] = rowData[i];
            }
            if (!this.Data.Rows.Contains(this.GetPrimaryKey(newRow)))
            {
               this.Data.Rows.Add(newRow);
               return true;
            }
            return false;
         }
      }

      private object[] GetPrimaryKey(DataRow row)
      {
         var keys = new List<object>();
         foreach (var pk in this.Data.PrimaryKey)
         {
            keys.Add(row[pk.ColumnName]);
         }
         return keys.ToArray();
      }
   }
}
