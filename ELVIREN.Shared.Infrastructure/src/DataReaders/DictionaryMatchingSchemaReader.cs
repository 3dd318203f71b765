using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ELVIREN.Shared.Application.Extensions;

namespace ELVIREN.Shared.Infrastructure.DataReaders;

/// <summary>
/// A DbDataReader implementation that enforces schema column order and types
/// from a provided schema source (either TableSchemaMetadata from cache or DataTable).
/// Supports Bulk Copy by materializing dictionary rows in schema order.
/// 
/// Features:
/// - Case-insensitive column name matching (for legacy databases with mixed-case column names).
/// - NextResult() returns false (single-result-set reader).
/// - RecordsAffected tracks consumed rows.
/// - Optional mapRow callback invoked before materialization (e.g., inject DB-managed columns).
/// - Constructor path for SqlBulkCopy with cached metadata.
/// </summary>
internal class DictionaryMatchingSchemaReader : DbDataReader
{
    private readonly IEnumerator<IDictionary<string, object>> _enumerator;
    private readonly TableColumnMetadata[] _columns;
    private readonly Dictionary<string, int> _ordinalMap;
    private readonly Action<IDictionary<string, object>>? _mapRow;

    private bool _isClosed;
    private int _recordsAffected;

    /// <summary>
    /// Primary constructor - resolves columns from cached TableSchemaMetadata
    /// (no DataColumn lookups, no per-row schema allocation).
    /// </summary>
    public DictionaryMatchingSchemaReader(
        IEnumerable<IDictionary<string, object>> sourceRows,
        TableSchemaMetadata schema,
        Action<IDictionary<string, object>>? mapRow = null)
    {
        if (sourceRows is null)
            throw new ArgumentNullException(nameof(sourceRows));
        if (schema is null)
            throw new ArgumentNullException(nameof(schema));

        _enumerator = sourceRows.GetEnumerator();
        _mapRow = mapRow;

        // Schema is already typed, non-null Type, with pre-computed ordinal map.
        _columns = schema.Columns;
        // Both fields reference the cached schema's own array and map rather than copies. Nothing
        // in this reader modifies them.
        _ordinalMap = schema.OrdinalMap;
    }

    /// <summary>
    /// Legacy constructor - accepts SchemaOnly/KeyInfo DataTable.
    /// Preserved for call sites that already have a schema table.
    /// Preferred path should use <see cref="TableSchemaMetadata"/> via <see cref="TableSchemaCache"/>.
    /// </summary>
    public DictionaryMatchingSchemaReader(
        IEnumerable<IDictionary<string, object>> sourceRows,
        DataTable schema,
        Action<IDictionary<string, object>>? mapRow = null)
    {
        if (sourceRows is null)
            throw new ArgumentNullException(nameof(sourceRows));
        if (schema is null)
            throw new ArgumentNullException(nameof(schema));

        _enumerator = sourceRows.GetEnumerator();
        _mapRow = mapRow;

        var columns = new List<TableColumnMetadata>(schema.Columns.Count);
        _ordinalMap = new Dictionary<string, int>(schema.Columns.Count, StringComparer.OrdinalIgnoreCase);
        var ordinal = 0;

        foreach (DataColumn column in schema.Columns)
        {
            columns.Add(new TableColumnMetadata(
                column.ColumnName,
                column.DataType,
                column.AllowDBNull,
                column.MaxLength > 0 ? column.MaxLength : null,
                ordinal));
            // The map ignores case, so two columns whose names differ only in case share one key
            // and the later ordinal wins. GetOrdinal then never returns the earlier column.
            _ordinalMap[column.ColumnName] = ordinal;
            ordinal++;
        }

        _columns = columns.ToArray();
    }

    public override int FieldCount => _columns.Length;
    public override bool HasRows => true;
    public override bool IsClosed => _isClosed;
    public override int RecordsAffected => _recordsAffected;
    public override int Depth => 0;

    public override object this[int ordinal] => GetValue(ordinal);
    public override object this[string name] => GetValue(GetOrdinal(name));

    public override bool Read()
    {
        if (_isClosed)
            return false;

        var hasNext = _enumerator.MoveNext();
        if (hasNext)
        {
            // The row is counted as soon as the source yields it, before the callback runs, so a
            // row whose callback throws is still counted.
            _recordsAffected++;
            // The callback runs once per row, right after advancing and before any GetValue.
            // Changes it makes to the dictionary are therefore seen by every column of that row. A
            // null row skips the callback, and GetValue then throws.
            if (_mapRow is not null && _enumerator.Current is not null)
                _mapRow(_enumerator.Current);
        }
        return hasNext;
    }

    /// <summary>
    /// Single-result-set reader. Always returns false.
    /// </summary>
    public override bool NextResult()
    {
        return false;
    }

    public override void Close()
    {
        // The guard ensures the enumerator is disposed only once. After closing, Read always
        // returns false.
        if (!_isClosed)
        {
            _isClosed = true;
            _enumerator.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Close();
        base.Dispose(disposing);
    }

    public override string GetName(int ordinal) => _columns[ordinal].ColumnName;

    /// <summary>
    /// Case-insensitive column name lookup. Needed for legacy databases
    /// where the SQL Server schema has mixed-case column names
    /// like RC_CODE that don't match the .NET object's PascalCase properties.
    /// </summary>
    public override int GetOrdinal(string name)
    {
        if (_ordinalMap.TryGetValue(name, out var ordinal))
            return ordinal;

        throw new IndexOutOfRangeException($"Column '{name}' does not exist in schema.");
    }

    public override Type GetFieldType(int ordinal) => _columns[ordinal].DataType;

    public override string GetDataTypeName(int ordinal) => _columns[ordinal].DataType.Name;

    public override object GetValue(int ordinal)
    {
        var currentRow = _enumerator.Current;
        if (currentRow is null)
            throw new InvalidOperationException("No current row to read from.");

        var column = _columns[ordinal];

        // Fast path: exact match
        if (!currentRow.TryGetValue(column.ColumnName, out var rawValue))
        {
            // Slow path: case-insensitive fallback ONLY when exact match fails.
            // This happens when source keys and schema column names differ in casing
            // (e.g., RC_CODE vs Rc_code).
            rawValue = FindValueCaseInsensitive(currentRow, column.ColumnName);
        }

        var converted = rawValue.ConvertValue(column.DataType, column.AllowDbNull);
        // Null results become DBNull.Value, so this method never returns null.
        return converted ?? DBNull.Value;
    }

    /// <summary>
    /// Uses case-insensitive matching only when exact match fails.
    /// Handles legacy DBs where column names have different casing (e.g., RC_CODE vs Rc_code).
    /// </summary>
    private static object? FindValueCaseInsensitive(IDictionary<string, object> row, string targetKey)
    {
        // This is a linear scan per column per row. If a row holds several keys differing only in
        // case, the first one enumerated wins.
        foreach (var kvp in row)
        {
            if (string.Equals(kvp.Key, targetKey, StringComparison.OrdinalIgnoreCase))
                return kvp.Value;
        }
        return null;
    }

    public override int GetValues(object[] values)
    {
        // Copies only min(values.Length, FieldCount) values. For example, a 3-slot array on a
        // 5-column schema fills 3 slots and returns 3.
        var count = Math.Min(values.Length, FieldCount);
        for (var i = 0; i < count; i++)
            values[i] = GetValue(i);
        return count;
    }

    public override bool IsDBNull(int ordinal)
    {
        var val = GetValue(ordinal);
        return val is DBNull or null;
    }

    public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
    public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
    public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
    public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
    public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
    public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
    public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
    public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
    public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
    public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
    public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
    /// <summary>
    /// DBNull's ToString gives an empty string, so a null column reads as "" rather than throwing.
    /// </summary>
    public override string GetString(int ordinal) => GetValue(ordinal)?.ToString() ?? string.Empty;

    public override long GetBytes(int ordinal, long dataOffset, byte[]? buffer, int bufferOffset, int length) => 0;
    public override long GetChars(int ordinal, long dataOffset, char[]? buffer, int bufferOffset, int length) => 0;

    /// <summary>
    /// With closeReader false, enumerating does not close this reader, and the caller still owns
    /// disposal.
    /// </summary>
    public override IEnumerator GetEnumerator() => new DbEnumerator(this, closeReader: false);
}
