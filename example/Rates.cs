/*
 * Loads the Rate table from the first argument's connection string, adds a row from the next three
 * arguments, saves only added rows, then prints all rows.
 */
#:project ../src/Sage.Data.Pervasive.csproj
#:property Nullable=disable
using System;
using System.Data;

using Sage.Data.Pervasive;

PervasiveAccessProvider provider = new PervasiveAccessProvider();
DataSet dataSet = new DataSet();
IDataAdapter adapter = provider.Fill(dataSet, args[0], "Rate");
DataTable rate = dataSet.Tables["Rate"];
rate.Rows.Add(args[1], args[2], double.Parse(args[3]));
provider.Update(dataSet, DataViewRowState.Added, adapter);
foreach (DataRow row in rate.Rows)
    Console.WriteLine(string.Join(" | ", row.ItemArray));
