/*
 * Base for database-specific providers. Fill reads every row of one table through the subclass's
 * connection and adapter. It then lets the subclass add schema and build update commands, and
 * returns the adapter that is later passed back to Update.
 */
using System.Data;

namespace Sage.Data.AOF
{
    public abstract class DataAccessProvider
    {
        public IDataAdapter Fill(DataSet dataSet, string connectionString, string tableName)
        {
            IDbCommand selectCommand = CreateConnection(connectionString).CreateCommand();
            selectCommand.CommandText = "select * from \"" + tableName + "\"";
            IDbDataAdapter adapter = CreateDataAdapter(selectCommand);
            // DbDataAdapter.Fill names its first result set "Table", so this mapping puts the rows
            // in a DataTable named after the database table.
            adapter.TableMappings.Add("Table", tableName);
            adapter.Fill(dataSet);
            FillSchema(dataSet, adapter);
            BuildUpdateCommands(adapter);
            return adapter;
        }

        public abstract void Update(DataSet dataSet, DataViewRowState rowState, IDataAdapter adapter);

        protected abstract void FillSchema(DataSet dataSet, IDataAdapter adapter);

        protected abstract IDbConnection CreateConnection(string connectionString);

        protected abstract IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand);

        protected abstract void BuildUpdateCommands(IDbDataAdapter adapter);
    }
}
