/*
 * Reshapes DataTable data: GetMatchingSchema copies a source's rows into a clone of a target
 * schema, filling each target column through GetValue, which hands the cell to ConvertValue for
 * the column's type. GetDefaultValue supplies the fallback when a value is absent or fails to
 * parse and the column rejects nulls. ToDictionaryList turns each row into a name-to-value
 * dictionary. Conversion goes through trimmed invariant text, so any value that reads as the
 * target type is accepted and unreadable ones fall back instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace ELVIREN.Shared.Application.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Aligns the schema of the source to the schema of the target to ensure all columns from the target exist in the source DataTable.
        /// </summary>
        /// <param name="source">The source DataTable</param>
        /// <param name="schema">The target DataTable to align schema with</param>
        public static DataTable GetMatchingSchema(this DataTable source, DataTable schema)
        {
            // Clone copies columns and constraints but no rows, so newDt starts empty with the
            // target's types and null rules.
            var newDt = schema.Clone();

            // A null or row-less source gets the empty clone with every target column; columns are
            // pruned only when there are rows.
            if (source == null || source.Rows.Count == 0)
                return newDt;

            // Remove columns in newDt not present in source
            foreach (var removedColumn in 
                newDt.Columns.Cast<DataColumn>()
                .Where(x => !source.Columns.Contains(x.ColumnName))
                .Select(x => x.ColumnName)
                .ToList())
            {
                // Names are gathered with ToList first, so removing columns does not alter the
                // collection being enumerated; afterwards each remaining target column has a
                // same-named source column.
                newDt.Columns.Remove(removedColumn);
            }

            // Source columns absent from the target are ignored; each kept cell is converted to
            // its target column's type.
            foreach (DataRow item in source.Rows)
            {
                var newRow = newDt.NewRow();
                foreach (DataColumn col in newDt.Columns)
                {
                    newRow[col] = GetValue(item, source.Columns[col.ColumnName], col);
                }

                newDt.Rows.Add(newRow);
            }

            return newDt;
        }

        /// <summary>
        /// A null source column yields DBNull when the destination allows nulls, else the type's
        /// default, e.g. 0 for int.
        /// </summary>
        public static object GetValue(DataRow drSource, DataColumn sourceColumn, DataColumn destinationColumn)
        {
            if (sourceColumn == null)
            {
                if (!destinationColumn.AllowDBNull)
                {
                    return GetDefaultValue(destinationColumn.DataType);
                }
                else
                {
                    return DBNull.Value;
                }
            }

            return ConvertValue(drSource[sourceColumn], destinationColumn.DataType, destinationColumn.AllowDBNull);
        }

        public static object ConvertValue(this object rawValue, Type destinationType, bool allowDbNull)
        {
            // Null and DBNull are handled alike: DBNull when nulls are allowed, otherwise the type
            // default.
            if (rawValue == null || rawValue is DBNull)
            {
                if (!allowDbNull)
                {
                    return GetDefaultValue(destinationType);
                }
                else
                {
                    return DBNull.Value;
                }
            }

            // The text is written in the invariant culture that the parsing below reads.
            var str = Convert.ToString(rawValue, System.Globalization.CultureInfo.InvariantCulture)?.Trim();
            // Text that is blank after trimming counts as absent, e.g. "  " into an int column
            // that rejects nulls gives 0.
            if (string.IsNullOrWhiteSpace(str))
            {
                if (!allowDbNull)
                {
                    return GetDefaultValue(destinationType);
                }
                else
                {
                    return DBNull.Value;
                }
            }

            // Unwrapping Nullable makes an int? column parse as int.
            var type = Nullable.GetUnderlyingType(destinationType) ?? destinationType;

            try
            {
                if (type == typeof(string))
                {
                    // The trimmed text is returned, so leading and trailing spaces are lost.
                    return str;
                }
                if (type == typeof(Guid))
                {
                    return Guid.TryParse(str, out var g) ? g : allowDbNull ? DBNull.Value : Guid.Empty;
                }
                if (type == typeof(int))
                {
                    // The integer parses use the default integer style, so "1,000" or "12.5" fail
                    // and give DBNull or 0.
                    return int.TryParse(str, out var i) ? i : allowDbNull ? DBNull.Value : 0;
                }
                if (type == typeof(long))
                {
                    return long.TryParse(str, out var l) ? l : allowDbNull ? DBNull.Value : 0L;
                }
                if (type == typeof(short))
                {
                    return short.TryParse(str, out var s) ? s : allowDbNull ? DBNull.Value : (short)0;
                }
                if (type == typeof(decimal))
                {
                    // NumberStyles.Any accepts thousands separators, signs and exponents, so
                    // "1,234.50" becomes 1234.50m.
                    return decimal.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : allowDbNull ? DBNull.Value : 0m;
                }
                if (type == typeof(double))
                {
                    return double.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var dbl) ? dbl : allowDbNull ? DBNull.Value : 0d;
                }
                if (type == typeof(float))
                {
                    return float.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : allowDbNull ? DBNull.Value : 0f;
                }
                if (type == typeof(bool))
                {
                    // bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes"
                    // gives DBNull or false.
                    return bool.TryParse(str, out var b) ? b : allowDbNull ? DBNull.Value : false;
                }
                if (type == typeof(DateTime))
                {
                    // SqlDateTime.MinValue is the earliest value the SQL Server datetime type
                    // holds.
                    var defaultDateTimeValue = (DateTime)SqlDateTime.MinValue;
                    return DateTime.TryParse(str, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dt) ? dt : allowDbNull ? DBNull.Value : defaultDateTimeValue;
                }
                if (type == typeof(TimeSpan))
                {
                    return TimeSpan.TryParse(str, out var ts) ? ts : allowDbNull ? DBNull.Value : TimeSpan.Zero;
                }
                if (type.IsEnum)
                {
                    try
                    {
                        // Parsing ignores case and also accepts numeric text, so "2" converts to
                        // the value 2.
                        return Enum.Parse(type, str, true);
                    }
                    catch
                    {
                        return allowDbNull ? DBNull.Value : Activator.CreateInstance(type);
                    }
                }

                // Other types go through Convert.ChangeType, which throws for types with no
                // conversion from string; the catch below then supplies the fallback.
                return Convert.ChangeType(str, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Conversion failed - fallback to default or DBNull
                return allowDbNull ? DBNull.Value : GetDefaultValue(destinationType);
            }
        }

        /// <summary>
        /// Fallback for a column that rejects nulls: null for Nullable types and for reference
        /// types other than string, "" for string, Guid.Empty, SqlDateTime.MinValue, TimeSpan.Zero,
        /// or the zero value of other value types such as 0 or false; DBNull if creating that value
        /// throws.
        /// </summary>
        public static object GetDefaultValue(Type targetType)
        {
            try
            {
                // If it's a nullable value type (e.g., int?, Guid?), return null
                if (Nullable.GetUnderlyingType(targetType) != null)
                    return null;

                if (targetType == typeof(string))
                    return string.Empty;

                if (targetType == typeof(Guid))
                    return Guid.Empty;

                if (targetType == typeof(DateTime))
                    return (DateTime)SqlDateTime.MinValue;

                if (targetType == typeof(TimeSpan))
                    return TimeSpan.Zero;

                if (targetType.IsEnum)
                    return Activator.CreateInstance(targetType);

                if (targetType.IsValueType)
                    return Activator.CreateInstance(targetType); // e.g., int => 0, bool => false, etc.

                // Reference type: return null
                return null;
            }
            catch
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// One dictionary per row keyed by column name, with DBNull turned into null; a null or
        /// row-less table gives an empty list.
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(this DataTable source)
        {
            if (source == null || source.Rows.Count == 0)
                return [];

            var list = new List<Dictionary<string, object>>(source.Rows.Count);

            foreach (DataRow row in source.Rows)
            {
                var dict = new Dictionary<string, object>(source.Columns.Count);
                foreach (DataColumn col in source.Columns)
                {
                    dict[col.ColumnName] = row[col] == DBNull.Value ? null : row[col];
                }
                list.Add(dict);
            }

            return list;
        }
    }
}
