/*
 * Reads one named column from a SQLite result row as type T, turning database nulls into default
 * values and converting stored values into value, nullable and enum types.
 */
using System;
using System.Data.SQLite;


namespace Agent.SnmpService.Manager
{
    static class SQLiteExtensions
    {
        public static T Get<T>(this SQLiteDataReader rdr, string name)
        {
            int o = rdr.GetOrdinal(name);
            if(o<0)
                throw new SQLiteException(string.Format("Cannot find column {0} in results",name)); 
            var val = rdr[name];
            // A null column yields null for reference or nullable T, and zero for plain value
            // types such as int.
            if (val == DBNull.Value) { return default(T); }
            Type type = typeof(T);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // For int?, the value is converted to int, and the boxed int then casts to int?.
                Type nullableType = type.GetGenericArguments()[0];
                return (T)ConvertStructType(val, nullableType);
            }
            if (type.IsValueType)
            {
                return (T)ConvertStructType(val, typeof(T));
            }
            // Reference types get no conversion, so a stored value of another type throws
            // InvalidCastException.
            var t = (T)val;
            return t;
        }

        private static object ConvertStructType(object value, Type targetType)
        {
            if(targetType.IsEnum)
            {
                // Maps a stored integer onto the enum's member with that value.
                return Enum.ToObject(targetType,value);
            }
            return Convert.ChangeType(value, targetType);
        }
    }
}
