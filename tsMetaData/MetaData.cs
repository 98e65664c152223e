/*
 * Interfaces through which a loader hands out a table's metadata. The Get methods fill collections
 * that the caller supplies, with key column names and with field descriptions.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Sage.Data.MetaData
{
    public interface IMetaDataLoader
    {
        IMetaDataTable GetMetaData(string tableName);
    }

    public interface IMetaDataTable
    {
        void GetPrimaryKeys(StringCollection primaryKeys);
        void GetAllFields(ArrayList fields);
    }

    public interface IDataField
    {
        string ColumnName { get; }
        bool AllowDBNull { get; }
        Type DataType { get; }
        int FieldLength { get; }
    }
}
