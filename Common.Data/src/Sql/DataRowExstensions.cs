/*
 * Reads a DataRow column as T and turns DBNull into default(T). Any other value is unboxed, so a
 * value type must match the stored type exactly: a long column read as int throws.
 */
using System;
using System.Data;
using Common.Data.Vng.Caloric;
using Common.Interfaces.Data;

namespace Common.Data.Sql
{
    internal static class DataRowExstensions
    {
        public static T ConvertTo<T>(this DataRow dataRow, string columnName)
        {
            var valueType = dataRow[columnName].GetType();
            if( valueType == typeof(DBNull) ) return default;
            return (T)dataRow[columnName];
        }
    }
}
