/*
 * Supplies the Pervasive PSQL form of the data access provider: it creates Psql connections and
 * adapters, copies key, nullability and string-length rules from a metadata loader onto a
 * dataset's first table, and sends changed rows back through the adapter. Building update commands
 * attaches a command builder and a RowUpdating handler. That handler rewrites each DELETE the
 * adapter runs so it matches rows on primary key literals alone, taking the key values from the
 * generated command's parameters through _GetKeyValue.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Reflection;

using Sage.Data.AOF;
using Sage.Data.MetaData;

using Pervasive.Data.SqlClient;

namespace Sage.Data.Pervasive
{
    public class PervasiveAccessProvider : DataAccessProvider
    {
        public PervasiveAccessProvider()
        {
        }



        /// <summary>
        /// Shapes only dataset.Tables[0]; that table's TableName picks the metadata, so it must be
        /// set before this runs.
        /// </summary>
        protected override void FillSchema(DataSet dataset, IDataAdapter adapter)
        {
            Assembly metaDataAssembly = Assembly.Load("tsMetaData");
            // The loader is found by assembly and type name at run time rather than referenced
            // directly.
            Sage.Data.MetaData.IMetaDataLoader loader = (Sage.Data.MetaData.IMetaDataLoader)metaDataAssembly.CreateInstance("Sage.Data.CRE.MetaDataLoader");

            IMetaDataTable metaTable = loader.GetMetaData(dataset.Tables[0].TableName);
            StringCollection primaryKeys = new StringCollection();
            metaTable.GetPrimaryKeys(primaryKeys);
            DataTable schemaTable = dataset.Tables[0];
            List<DataColumn> keys = new List<DataColumn>();
            foreach (string key in primaryKeys)
                keys.Add(schemaTable.Columns[key]);
            schemaTable.PrimaryKey = keys.ToArray();

            ArrayList fields = new ArrayList();
            metaTable.GetAllFields(fields);
            for (int i = 0; i < fields.Count; i++)
            {
                IDataField field = fields[i] as IDataField;
                schemaTable.Columns[field.ColumnName].AllowDBNull = field.AllowDBNull;
                // MaxLength is set only for string fields, so other column types keep their
                // default.
                if (field.DataType == typeof(string))
                    schemaTable.Columns[field.ColumnName].MaxLength = field.FieldLength;
            }
        }

        public override void Update(DataSet dataSet, DataViewRowState rowState, IDataAdapter adapter)
        {
            // The target table comes from the adapter's "Table" mapping, which must therefore
            // exist and name a table in the dataset.
            string tableName = ((DataTableMapping)adapter.TableMappings["Table"]).DataSetTable;
            DataTable dataTable = dataSet.Tables[tableName];
            // Only rows in the requested state are passed on; for example,
            // DataViewRowState.Deleted sends just the deleted rows.
            DataRow[] rows = dataTable.Select(null, null, rowState);
            ((PsqlDataAdapter)adapter).Update(rows);
        }

        protected override IDbConnection CreateConnection(string connectionString)
        {
            return new PsqlConnection(connectionString);
        }

        protected override IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
        {
            return new PsqlDataAdapter((PsqlCommand)selectCommand);
        }

        protected override void BuildUpdateCommands(IDbDataAdapter adapter)
        {
            PsqlDataAdapter psqlAdapter = (PsqlDataAdapter)adapter;
            PsqlCommandBuilder builder = new PsqlCommandBuilder(psqlAdapter);
            // Each call adds another subscription to the same handler, which fires once per row
            // before its command runs.
            psqlAdapter.RowUpdating += new PsqlRowUpdatingEventHandler(RowUpdating);
            // Identifiers in the generated SQL are wrapped in double quotes.
            builder.QuotePrefix = builder.QuoteSuffix = "\"";
        }

        private void RowUpdating(object sender, PsqlRowUpdatingEventArgs args)
        {
            if (args.StatementType == StatementType.Delete)
            {
                /*
                 * Pervasive adds an additional parameter for the optimistic concurrency check when 
                 * constructing DELETE statements in case it is required. Without that extra parameter,
                 * the optimistic concurrency check will fail because the other parameters will be
                 * use the updated value. We don't want the optimistic concurrency check because we're
                 * deleting the record anyway.
                 * 
                 * This requires building a new delete command to remove the where clause.
                 * 
                 */
                DataTable table = args.Row.Table;
                DataColumn[] keyColumns = table.PrimaryKey;
                // The DELETE is rewritten only when the table has a key, a name, and a first key
                // column that is not hidden; otherwise the builder's command runs as generated.
                if (keyColumns.Length > 0)
                {
                    if (table.TableName.Length > 0)
                    {
                        if (keyColumns[0].ColumnMapping != MappingType.Hidden)
                        {
                            string commandText = "Delete from \"" + table.TableName + "\" where ";
                            for (int i = 0; i < keyColumns.Length; i++)
                            {
                                if (i > 0)
                                    commandText += " AND ";
                                // Each key adds a term such as Name = 'value', with single quotes
                                // doubled, so O'Brien becomes 'O''Brien'; two keys give a = '1'
                                // AND b = '2'.
                                commandText += keyColumns[i] + " = '" + _GetKeyValue(keyColumns[i].ToString(), args.Command.Parameters).Replace("'", "''") + "'";
                            }

                            // Only the text is replaced; the parameter collection is left as the
                            // builder filled it.
                            args.Command.CommandText = commandText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the first parameter whose SourceColumn matches the key column.
        /// DateTime values keep only the date, so 2 March 2010 14:30 becomes "2010-03-02"; other
        /// values use ToString.
        /// </summary>
        private string _GetKeyValue(string keyColumn, PsqlParameterCollection parameters)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].SourceColumn == keyColumn)
                {
                    if (parameters[i].DbType == DbType.DateTime)
                    {
                        return ((DateTime)Convert.ChangeType(parameters[i].Value, typeof(DateTime))).ToString("yyyy-MM-dd");
                    }
                    else
                        return parameters[i].Value.ToString();
                }
            }

            // With no matching parameter, the exception escapes the RowUpdating handler.
            throw new ApplicationException("PervasiveAccessProvider::_GetKeyValue(): Could not find parameter value for " + keyColumn);
        }
    }
}
