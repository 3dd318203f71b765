using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELVIREN.Shared.Application.Constants;

namespace ELVIREN.Shared.Infrastructure.DataReaders;

/// <summary>
/// Provides cached schema metadata for tables to avoid expensive DataTable structures.
/// Schema is fetched once per table (per database) and reused for all dictionary-to-bulk-copy operations.
/// 
/// Benefits:
/// - Eliminates repeated schema reads.
/// - Avoids DataTable schema handling in DictionaryMatchingSchemaReader.
/// - Provides ordinal map for O(1) column lookups.
/// </summary>
public static class TableSchemaCache
{
    /// <summary>
    /// Entries are keyed by database name plus table text, ignoring case. The Lazy wrapper makes
    /// concurrent callers for one key await a single fetch instead of each running the query.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lazy<Task<TableSchemaMetadata>>> _schemaCache
        = new(StringComparer.OrdinalIgnoreCase);

    private static readonly Regex _qualifiedNamePattern = new(
        @"^(\[(?:[^\]]|\]\])+\]|[A-Za-z_#@][A-Za-z0-9_@$#]*)(\.(\[(?:[^\]]|\]\])+\]|[A-Za-z_#@][A-Za-z0-9_@$#]*)){0,3}$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Gets cached schema metadata for a table, fetching once if not cached.
    /// </summary>
    /// <param name="connection">An open SQL connection.</param>
    /// <param name="fullTableName">
    /// The qualified table name resolved by EF Core metadata and already includes the required security delimiters, 
    /// e.g., <c>[dbo].[PatientsLastName]</c>.
    /// </param>
    /// <param name="ct">Cancellation token (optional).</param>
    /// <returns>Cached or fresh schema metadata.</returns>
    public static async Task<TableSchemaMetadata> GetSchemaAsync(
        SqlConnection connection,
        string fullTableName,
        System.Threading.CancellationToken ct = default)
    {
        if (connection is null)
            throw new ArgumentNullException(nameof(connection));
        if (string.IsNullOrWhiteSpace(fullTableName))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(fullTableName));

        // Use database name plus table name as cache key
        // e.g., "MyDB::dbo.MyTable" regardless of connection string variations
        var cacheKey = $"{connection.Database}::{fullTableName}";

        // Thread-safe lazy initialization: fetch once per unique key
        var lazySchema = _schemaCache.GetOrAdd(cacheKey, key =>
            new Lazy<Task<TableSchemaMetadata>>(
                () => FetchSchemaAsync(connection, fullTableName, ct),
                System.Threading.LazyThreadSafetyMode.ExecutionAndPublication));

        // The Lazy captures the first caller's connection and token. When that caller cancels, a
        // waiter that did not cancel fetches again on its own connection. On any other failure the
        // entry is dropped so the next call fetches again, while callers already awaiting it still
        // get the exception.
        try
        {
            return await lazySchema.Value.ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            _schemaCache.TryRemove(new KeyValuePair<string, Lazy<Task<TableSchemaMetadata>>>(cacheKey, lazySchema));
            return await GetSchemaAsync(connection, fullTableName, ct).ConfigureAwait(false);
        }
        catch
        {
            // Remove failed entry so retry is possible
            _schemaCache.TryRemove(cacheKey, out _);
            throw;
        }
    }

    /// <summary>
    /// Fetches table schema using SchemaOnly query (TOP 0 projection).
    /// No data rows transferred, minimal overhead.
    /// </summary>
    private static async Task<TableSchemaMetadata> FetchSchemaAsync(
        SqlConnection connection,
        string fullTableName,
        System.Threading.CancellationToken ct)
    {
        // Ensure connection is open
        if (connection.State != System.Data.ConnectionState.Open)
            await connection.OpenAsync(ct).ConfigureAwait(false);

        // The name is spliced into SQL text, so it must match first. It needs one to four
        // dot-separated parts, each either bracketed, with ]] for a literal ], or starting with a
        // letter, _, # or @. For example, [dbo].[T] passes and dbo.T; x fails. This check runs
        // only after the connection has been opened.
        if (!_qualifiedNamePattern.IsMatch(fullTableName))
            throw new ArgumentException("Table name is not a valid qualified identifier.", nameof(fullTableName));

        // TOP 0 together with SchemaOnly returns column metadata with no rows.
        var query = $"SELECT TOP 0 * FROM {fullTableName}";

        using var cmd = new SqlCommand(query, connection)
        {
            CommandType = System.Data.CommandType.Text,
            CommandTimeout = TimeoutConstants.SQL_COMMAND_TIMEOUT
        };

        using var reader = await cmd.ExecuteReaderAsync(
            System.Data.CommandBehavior.SchemaOnly | System.Data.CommandBehavior.KeyInfo,
            ct).ConfigureAwait(false);

        var schema = reader.GetColumnSchema();
        var columns = new List<TableColumnMetadata>(schema.Count);
        var ordinal = 0;

        foreach (var column in schema)
        {
            columns.Add(new TableColumnMetadata(
                column.ColumnName,
                column.DataType ?? typeof(object),
                column.AllowDBNull ?? true,
                column.ColumnSize,
                ordinal++));
        }

        // Ordinals follow the server's column order, which is the order the reader serves values
        // in.
        return new TableSchemaMetadata(fullTableName, columns);
    }

    /// <summary>
    /// Clears cached schema entries. Useful for testing or reconnection scenarios.
    /// </summary>
    /// <param name="database">If provided, only clears cache for this database. If null, clears all.</param>
    /// <param name="tableName">If provided with database, only clears matching entry.</param>
    public static void InvalidateCache(string? database = null, string? tableName = null)
    {
        if (database is null && tableName is null)
        {
            _schemaCache.Clear();
            return;
        }

        foreach (var key in _schemaCache.Keys)
        {
            // Matching is on the key text, so tableName must be written as it was passed to
            // GetSchemaAsync. For example, "[dbo].[T]" clears "Db::[dbo].[T]", but "T" clears
            // nothing. A tableName given without a database clears that table in every database.
            if (database is not null && !key.StartsWith($"{database}::", StringComparison.OrdinalIgnoreCase))
                continue;
            if (tableName is not null && !key.EndsWith($"::{tableName}", StringComparison.OrdinalIgnoreCase))
                continue;

            _schemaCache.TryRemove(key, out _);
        }
    }
}

/// <summary>
/// Column metadata: typed, safe for ordinal access.
/// </summary>
public sealed class TableColumnMetadata(
    string columnName,
    Type dataType,
    bool allowDbNull,
    int? columnSize,
    int ordinal)
{
    public string ColumnName { get; } = columnName;
    public Type DataType { get; } = dataType;
    public bool AllowDbNull { get; } = allowDbNull;
    public int? ColumnSize { get; } = columnSize;
    public int Ordinal { get; } = ordinal;
}

/// <summary>
/// Full table schema metadata cached per table.
/// </summary>
public sealed class TableSchemaMetadata
{
    public string TableName { get; }
    public TableColumnMetadata[] Columns { get; }
    
    /// <summary>
    /// Pre-computed ordinal map for O(1) column lookups.
    /// Case-insensitive for legacy database support.
    /// </summary>
    public Dictionary<string, int> OrdinalMap { get; }

    public TableSchemaMetadata(string tableName, IEnumerable<TableColumnMetadata> columns)
    {
        TableName = tableName;
        Columns = columns.ToArray();
        OrdinalMap = new Dictionary<string, int>(Columns.Length, StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < Columns.Length; i++)
            OrdinalMap[Columns[i].ColumnName] = i;
    }
}
