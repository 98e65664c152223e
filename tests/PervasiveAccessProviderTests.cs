/*
 * xUnit tests that run PervasiveAccessProvider against a temporary SQLite file. The constructor
 * seeds that file from the Rate.sql script before each test. The tests check what Fill loads and
 * what Update writes back.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using Pervasive.Data.SqlClient;
using Sage.Data.Pervasive;
using Xunit;

public class PervasiveAccessProviderTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own new temporary file and
    /// no data is shared.
    /// </summary>
    private string _connectionString = "Data Source=" + Path.GetTempFileName();
    private PervasiveAccessProvider _provider = new PervasiveAccessProvider();
    private DataSet _dataSet = new DataSet();

    public PervasiveAccessProviderTests()
    {
        Execute(File.ReadAllText("Rate.sql"));
    }

    [Fact]
    public void FillLoadsTheTableWithTheKeysAndLengthsOfTheMetaData()
    {
        _provider.Fill(_dataSet, _connectionString, "Rate");
        DataTable rate = _dataSet.Tables["Rate"];
        Assert.Equal(2, rate.Rows.Count);
        Assert.Equal(new[] { "Employee", "Date" }, rate.PrimaryKey.Select(column => column.ColumnName));
        // The value has eleven characters, so the throw shows that Fill gave the column a
        // MaxLength below eleven, taken from the metadata.
        Assert.Throws<ArgumentException>(() => rate.Rows[0]["Employee"] = "ELEVENCHARS");
    }

    [Fact]
    public void UpdateSavesEachRowStateAndDeletesByTheKeyAlone()
    {
        IDataAdapter adapter = _provider.Fill(_dataSet, _connectionString, "Rate");
        // This changes the second row's Amount in the database after Fill. That row's delete still
        // has to succeed, which holds only if the delete matches on the key columns alone. The
        // doubled quote also exercises quoting in the seeded data.
        Execute("update Rate set Amount = 99 where Employee = 'O''NEIL'");
        DataTable rate = _dataSet.Tables["Rate"];
        rate.Rows[0]["Amount"] = 21.0;
        rate.Rows[1].Delete();
        rate.Rows.Add("BOB", "2026-12-10", 30.0);
        _provider.Update(_dataSet, DataViewRowState.Deleted, adapter);
        _provider.Update(_dataSet, DataViewRowState.ModifiedCurrent, adapter);
        _provider.Update(_dataSet, DataViewRowState.Added, adapter);
        // SQLite prints a REAL column with a trailing ".0", so 21 is shown as "21.0".
        Assert.Equal("ANN 2026-01-01 21.0|BOB 2026-12-10 30.0",
            Execute("select group_concat(Employee || ' ' || Date || ' ' || Amount, '|') from Rate"));
    }

    private object Execute(string commandText)
    {
        using (PsqlConnection connection = new PsqlConnection(_connectionString))
        {
            connection.Open();
            PsqlCommand command = connection.CreateCommand();
            command.CommandText = commandText;
            return command.ExecuteScalar();
        }
    }
}
