/*
 * Snapshot of one data record: the constructor copies every field's name and value into a
 * dictionary, which GetCol reads by exact column name.
 */
using System.Collections.Generic;
using System.Data;

namespace Common.Utils.Python
{
    public class PythonDatabaseRow
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal PythonDatabaseRow(IDataRecord dataReader)
        {
            for (int i = 0; i < dataReader.FieldCount; i++)
                _values.Add(dataReader.GetName(i), dataReader.GetValue(i));
        }

        public object GetCol(string columnName)
        {
            return _values[columnName];
        }
    }
}
