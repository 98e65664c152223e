/*
 * Reads table metadata from tsMetaData.xml in the application's base directory. The root's child
 * element that is named after the table holds one element per field. That element's attributes
 * give the column name, key flag, nullability, type name and length, and each DataField property
 * reads its attribute anew on every access.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

using Sage.Data.MetaData;

namespace Sage.Data.CRE
{
    public class MetaDataLoader : IMetaDataLoader
    {
        public IMetaDataTable GetMetaData(string tableName)
        {
            XmlDocument document = new XmlDocument();
            // The file is loaded again on every call, with no caching between tables.
            document.Load(Path.Combine(AppContext.BaseDirectory, "tsMetaData.xml"));
            // The indexer gives null when the root has no child element with that name, so
            // MetaDataTable then holds null.
            return new MetaDataTable(document.DocumentElement[tableName]);
        }
    }

    internal class MetaDataTable(XmlElement table) : IMetaDataTable
    {
        public void GetPrimaryKeys(StringCollection primaryKeys)
        {
            foreach (XmlElement field in table.ChildNodes)
                if (field.GetAttribute("Key") == "true")
                    primaryKeys.Add(field.GetAttribute("ColumnName"));
        }

        public void GetAllFields(ArrayList fields)
        {
            foreach (XmlElement field in table.ChildNodes)
                fields.Add(new DataField(field));
        }
    }

    internal class DataField(XmlElement element) : IDataField
    {
        public string ColumnName => element.GetAttribute("ColumnName");
        public bool AllowDBNull => element.GetAttribute("AllowDBNull") == "true";
        /// <summary>
        /// Type.GetType gives null for a name it cannot resolve. "System.String" resolves, but a
        /// type in another assembly needs its assembly-qualified name.
        /// </summary>
        public Type DataType => Type.GetType(element.GetAttribute("Type"));
        public int FieldLength => int.Parse(element.GetAttribute("Length"));
    }
}
