// Stand-in for Pervasive's ADO.NET provider (Pervasive.Data.SqlClient), which no package registry
// serves: it hands the SQL on to SQLite (Microsoft.Data.Sqlite). A connection string is "Data Source=FILE".
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Pervasive.Data.SqlClient
{
    public class PsqlConnection(string connectionString) : SqliteConnection(connectionString)
    {
        public override PsqlCommand CreateCommand() => new PsqlCommand { Connection = this };
    }

    public class PsqlCommand : SqliteCommand
    {
        /// <summary>
        /// Pervasive's real PsqlParameterCollection supports adding and removing parameters. This
        /// stub builds a new wrapper on each access and exposes only Count and an indexer, so
        /// parameters can be added only through the SQLite base collection.
        /// </summary>
        public new PsqlParameterCollection Parameters => new PsqlParameterCollection(base.Parameters);
    }

    public class PsqlParameterCollection(SqliteParameterCollection parameters)
    {
        public int Count => parameters.Count;
        public SqliteParameter this[int index] => parameters[index];
    }

    public delegate void PsqlRowUpdatingEventHandler(object sender, PsqlRowUpdatingEventArgs e);

    public class PsqlRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        : RowUpdatingEventArgs(row, command, statementType, tableMapping)
    {
        public new PsqlCommand Command => (PsqlCommand)base.Command;
    }

    public class PsqlDataAdapter : DbDataAdapter
    {
        public PsqlDataAdapter(PsqlCommand selectCommand) => SelectCommand = selectCommand;

        public event PsqlRowUpdatingEventHandler RowUpdating;

        protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            => new PsqlRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);

        protected override void OnRowUpdating(RowUpdatingEventArgs value) => RowUpdating?.Invoke(this, (PsqlRowUpdatingEventArgs)value);
    }

    public class PsqlCommandBuilder : DbCommandBuilder
    {
        public PsqlCommandBuilder(PsqlDataAdapter adapter) => DataAdapter = adapter;

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            if (adapter == DataAdapter)
                ((PsqlDataAdapter)adapter).RowUpdating -= RowUpdating;
            else
                ((PsqlDataAdapter)adapter).RowUpdating += RowUpdating;
        }

        private void RowUpdating(object sender, PsqlRowUpdatingEventArgs e) => RowUpdatingHandler(e);

        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => GetParameterName(parameterOrdinal);

        // DbCommandBuilder leaves Size at 0, and SQLite then cuts text values to nothing.
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) => parameter.Size = -1;
    }
}
