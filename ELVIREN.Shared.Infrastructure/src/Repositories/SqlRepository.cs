/*
 * Runs SQL Server reads and writes through Dapper, plain ADO.NET commands and SqlBulkCopy, opening
 * a fresh connection from the stored connection string for each database call and disposing it
 * when that call ends. Writes come in several forms: text statements spliced together from
 * caller-supplied table, column, value and predicate strings; stored procedures; table-valued
 * parameters; and bulk copies. The schema-aware bulk paths first read the destination layout
 * through TableSchemaCache and then stream rows through readers shaped to that layout. Reads
 * return arrays, DataTables, DataSets or PagedData, built from query specifications or from
 * SqlQueryBuilder. The only shared state is the read-only connection string and logger, apart from
 * tables named with a staging. prefix, which need the staging schema to exist first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ELVIREN.Shared.Application.Builders;
using ELVIREN.Shared.Application.Constants;
using ELVIREN.Shared.Application.Repositories;
using ELVIREN.Shared.Domain.Abstraction;
using ELVIREN.Shared.Domain.ValueObjects;
using ELVIREN.Shared.Infrastructure.DataReaders;
using ELVIREN.Shared.Infrastructure.Extensions;

namespace ELVIREN.Shared.Infrastructure.Repositories;

/// <summary>
/// Implements IRepository over one connection string. It keeps no per-call state: every method
/// builds, uses and disposes its own connection.
/// </summary>
internal class SqlRepository : IRepository
{
    /// <summary>
    /// Never null after construction; every connection the class creates is built from it.
    /// </summary>
    private readonly string connectionString;
    /// <summary>
    /// Never null: NullLogger stands in when none is given, so the static log helpers can call
    /// IsEnabled without a check.
    /// </summary>
    private readonly ILogger logger;

    public SqlRepository(string connectionString, ILogger logger = null)
    {
        this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        this.logger = logger ?? NullLogger.Instance;
    }

    /// <summary>
    /// Returns a new connection that has not been opened, and the caller owns and disposes it.
    /// Dapper calls further down open and close a closed connection on their own. The SqlCommand
    /// and SqlBulkCopy paths call Open or OpenAsync explicitly before they execute.
    /// </summary>
    public SqlConnection CreateConnection()
    {
        return new SqlConnection(connectionString);
    }

    public async Task<int> InsertRecords(string tableName, string columnNames, string values, object parameters)
    {
        using SqlConnection connection = CreateConnection();
        string sql = "INSERT INTO " + tableName + " (" + columnNames + ") Values \n(" + values + ")";
        return await connection.ExecuteAsync(sql, parameters).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Runs the named stored procedure and returns the affected-row count the server reports. A
    /// procedure that sets NOCOUNT ON makes that count -1.
    /// </summary>
    public async Task<int> InsertRecords(string procedureName, object parameter = null)
    {
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteAsync(procedureName, parameter, null, null, CommandType.StoredProcedure).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Sends a whole DataTable to a stored procedure as one table-valued parameter, with optional
    /// extra parameters beside it. A null commandTimeout falls back to the maximum timeout
    /// constant. The connection is opened only after every parameter is in place, and the result is
    /// the ExecuteNonQuery count.
    /// </summary>
    public async Task<int> InsertByStructuredType(string procedureName, string parameterName, string typeName, DataTable table, object additionalParameters = null, int? commandTimeout = null, CancellationToken ct = default)
    {
        using SqlConnection connection = CreateConnection();
        using SqlCommand cmd = new SqlCommand(procedureName, connection)
        {
            CommandType = CommandType.StoredProcedure,
            CommandTimeout = commandTimeout ?? TimeoutConstants.SQL_COMMAND_TIMEOUT_MAX
        };
        // The parameter name gets an "@" prefix when missing, so "rows" and "@rows" both work.
        string prefixedName = (parameterName.StartsWith("@", StringComparison.Ordinal) ? parameterName : ("@" + parameterName));
        // A null table is sent as DBNull; a structured parameter needs TypeName set to the table
        // type's name on the server.
        cmd.Parameters.AddWithValue(prefixedName, (object?)table ?? DBNull.Value).SqlDbType = SqlDbType.Structured;
        // The lookup uses the same prefixed name that was just added. A plain parameterName would
        // not find the "@"-prefixed entry.
        cmd.Parameters[prefixedName].TypeName = typeName;
        // Extra parameters are added after the table parameter, and a null object adds none.
        if (additionalParameters != null)
        {
            AddAdditionalParameters(cmd, additionalParameters);
        }

        // One token covers both opening and executing, so cancelling stops either step.
        await connection.OpenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        return await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// An async-named alias that forwards every argument unchanged.
    /// </summary>
    public Task<int> InsertByStructuredTypeAsync(string procedureName, string parameterName, string typeName, DataTable table, object additionalParameters = null, int? commandTimeout = null, CancellationToken ct = default(CancellationToken))
    {
        return InsertByStructuredType(procedureName, parameterName, typeName, table, additionalParameters, commandTimeout, ct);
    }

    /// <summary>
    /// Converts the sequence to a DataTable with one column per public property of T, in
    /// GetProperties order, then sends it as the table-valued parameter. Columns of a table-valued
    /// parameter bind by position, so that property order must line up with the column order of the
    /// server table type.
    /// </summary>
    public Task<int> InsertByStructuredType<T>(string procedureName, string parameterName, string typeName, IEnumerable<T> data, object additionalParameters = null, int? commandTimeout = null, CancellationToken ct = default(CancellationToken))
    {
        DataTable table = ToDataTable(data);
        return InsertByStructuredType(procedureName, parameterName, typeName, table, additionalParameters, commandTimeout, ct);
    }

    /// <summary>
    /// An async-named alias for the sequence overload.
    /// </summary>
    public Task<int> InsertByStructuredTypeAsync<T>(string procedureName, string parameterName, string typeName, IEnumerable<T> data, object additionalParameters = null, int? commandTimeout = null, CancellationToken ct = default(CancellationToken))
    {
        return InsertByStructuredType(procedureName, parameterName, typeName, data, additionalParameters, commandTimeout, ct);
    }

    /// <summary>
    /// Another name for the DataTable overload of InsertByStructuredType.
    /// </summary>
    public Task<int> InsertRecordsByStructuredType(string procedureName, string parameterName, string typeName, DataTable table, object additionalParameters = null, int? commandTimeout = null, CancellationToken ct = default(CancellationToken))
    {
        return InsertByStructuredType(procedureName, parameterName, typeName, table, additionalParameters, commandTimeout, ct);
    }

    /// <summary>
    /// Another name for the DataTable overload of InsertByStructuredType.
    /// </summary>
    public Task<int> InsertRecordsByStructuredTypeAsync(string procedureName, string parameterName, string typeName, DataTable table, object additionalParameters = null, int? commandTimeout = null, CancellationToken ct = default(CancellationToken))
    {
        return InsertByStructuredType(procedureName, parameterName, typeName, table, additionalParameters, commandTimeout, ct);
    }

    private static void AddAdditionalParameters(SqlCommand cmd, object additionalParameters)
    {
        // A caller may pass SqlParameter objects, a name/value dictionary, or an anonymous object
        // whose public properties become parameters; the checks run in that order, and null values
        // become DBNull.
        if (additionalParameters is IEnumerable<SqlParameter> sqlParams)
        {
            // Each SqlParameter is added as given. No "@" prefix is added here, so its own name
            // must already be in the form the procedure expects.
            foreach (SqlParameter sqlParam in sqlParams)
            {
                cmd.Parameters.Add(sqlParam);
            }

            return;
        }

        // A Dictionary<string, object> matches this branch. A Dictionary<string, string> does not,
        // because KeyValuePair is a struct and has no variance, so it falls through to the
        // property branch below.
        if (additionalParameters is IEnumerable<KeyValuePair<string, object>> dict)
        {
            foreach (KeyValuePair<string, object> item in dict)
            {
                string key = (item.Key.StartsWith("@", StringComparison.Ordinal) ? item.Key : ("@" + item.Key));
                cmd.Parameters.AddWithValue(key, item.Value ?? DBNull.Value);
            }

            return;
        }

        // Public instance properties are read in reflection order. For example, new { Id = 5, Note
        // = (string)null } adds @Id = 5 and @Note = DBNull.
        PropertyInfo[] properties = additionalParameters.GetType().GetProperties();
        foreach (PropertyInfo prop in properties)
        {
            string key = (prop.Name.StartsWith("@", StringComparison.Ordinal) ? prop.Name : ("@" + prop.Name));
            object value = prop.GetValue(additionalParameters);
            cmd.Parameters.AddWithValue(key, value ?? DBNull.Value);
        }
    }

    /// <summary>
    /// The destination is dbo. followed by the DataTable's own TableName. No default-value callback
    /// is passed.
    /// </summary>
    public async Task<int> WriteRowsAsync(DataTable input, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRows(input, "dbo." + input.TableName, null, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Same as WriteRowsAsync(DataTable) but with a callback handed to the schema-matching reader.
    /// </summary>
    public async Task<int> WriteRows(DataTable input, Action<DataTable, DataColumnCollection> mapDefaultValues, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRows(input, "dbo." + input.TableName, mapDefaultValues, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Targets staging. followed by the DataTable's TableName. The staging schema must already
    /// exist.
    /// </summary>
    public async Task<int> WriteToStagingRows(DataTable input, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRows(input, "staging." + input.TableName, null, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// The staging counterpart of WriteRows with a default-value callback.
    /// </summary>
    public async Task<int> WriteToStagingRows(DataTable input, Action<DataTable, DataColumnCollection> mapDefaultValues, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRows(input, "staging." + input.TableName, mapDefaultValues, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Forwards with no per-row callback. The table name gets the dbo. default in the overload it
    /// calls.
    /// </summary>
    public async Task<int> WriteRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRowsAsync(input, tableName, null, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Prefixes staging. to the table name. A name that already starts with staging. would end up
    /// with the schema twice.
    /// </summary>
    public async Task<int> WriteToStagingRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRowsAsync(input, "staging." + tableName, null, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Like the overload above, with mapRow handed on to the reader so it can adjust each
    /// dictionary.
    /// </summary>
    public async Task<int> WriteToStagingRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, Action<IDictionary<string, object>> mapRow, CancellationToken ct = default(CancellationToken))
    {
        return await WriteRowsAsync(input, "staging." + tableName, mapRow, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Bulk-copies a stream of dictionaries into a table whose column layout is read from the
    /// server. The input is enumerated lazily by the reader during the copy, so it is consumed once
    /// and only while WriteToServerAsync runs.
    /// </summary>
    public async Task<int> WriteRowsAsync(IEnumerable<IDictionary<string, object>> input, string tableName, Action<IDictionary<string, object>> mapRow, CancellationToken ct = default(CancellationToken))
    {
        // A null input writes nothing and returns 0 without opening a connection.
        if (input == null)
        {
            return 0;
        }

        // Names without a dbo. or staging. prefix default to dbo.
        string fullTableName = (tableName.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) || tableName.StartsWith("staging.", StringComparison.OrdinalIgnoreCase) ? tableName : ("dbo." + tableName));
        // For example, "Orders" becomes "dbo.Orders" while "staging.Orders" stays as it is. Any
        // other schema prefix is not recognised and also gets dbo. in front.
        LogWriteToTable(logger, fullTableName);
        using SqlConnection conn = CreateConnection();
        await conn.OpenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        // The schema is read on the same open connection before the bulk copy; every column it
        // lists is mapped by name, so the reader must yield values in that column order.
        TableSchemaMetadata schema = await TableSchemaCache.GetSchemaAsync(conn, fullTableName, ct).ConfigureAwait(continueOnCapturedContext: false);
        using SqlBulkCopy bulkCopy = new SqlBulkCopy(conn)
        {
            BulkCopyTimeout = TimeoutConstants.SQL_COMMAND_TIMEOUT_MAX,
            DestinationTableName = fullTableName,
            BatchSize = 5000,
            EnableStreaming = true
        };
        // Mappings come from the server schema, not from the input keys. The reader therefore has
        // to expose a field named after every schema column, or SqlBulkCopy rejects the mapping.
        for (int i = 0; i < schema.Columns.Length; i++)
        {
            string colName = schema.Columns[i].ColumnName;
            bulkCopy.ColumnMappings.Add(colName, colName);
        }

        using DictionaryMatchingSchemaReader reader = new DictionaryMatchingSchemaReader(input, schema, mapRow);
        try
        {
            // With EnableStreaming set, rows are pulled from the reader as they are sent rather
            // than buffered first. Cancelling the token stops the copy partway.
            await bulkCopy.WriteToServerAsync(reader, ct).ConfigureAwait(continueOnCapturedContext: false);
            // RowsCopied can be 0 when streaming completes without reporting a count; the reader's
            // own count is the fallback. With 12,000 rows and BatchSize 5000, the server sees
            // three batches of 5000, 5000 and 2000.
            return (bulkCopy.RowsCopied > 0) ? bulkCopy.RowsCopied : reader.RecordsAffected;
        }
        catch (Exception ex)
        {
            // What is thrown is either the original exception or an InvalidOperationException that
            // wraps it and names the oversized column.
            throw HandleSqlException(schema, ex);
        }
    }

    /// <summary>
    /// The DataTable form of the schema-aware bulk copy, used by all four DataTable WriteRows
    /// overloads. Rows go through DataTableMatchingSchemaReader, which is given the schema and the
    /// optional mapDefaultValues callback.
    /// </summary>
    public async Task<int> WriteRows(DataTable input, string tableName, Action<DataTable, DataColumnCollection> mapDefaultValues, CancellationToken ct = default(CancellationToken))
    {
        // An empty or null table returns 0 without opening a connection.
        if (input == null || input.Rows.Count <= 0)
        {
            return 0;
        }

        // Uses the same dbo. default as the dictionary path. The overloads above always pass a
        // name that already starts with dbo. or staging.
        string fullTableName = (tableName.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) || tableName.StartsWith("staging.", StringComparison.OrdinalIgnoreCase) ? tableName : ("dbo." + tableName));
        LogWriteToTable(logger, fullTableName);
        using SqlConnection conn = CreateConnection();
        await conn.OpenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        TableSchemaMetadata schema = await TableSchemaCache.GetSchemaAsync(conn, fullTableName, ct).ConfigureAwait(continueOnCapturedContext: false);
        using SqlBulkCopy bulkCopy = new SqlBulkCopy(conn)
        {
            BulkCopyTimeout = TimeoutConstants.SQL_COMMAND_TIMEOUT_MAX,
            DestinationTableName = fullTableName,
            BatchSize = 5000,
            EnableStreaming = true
        };
        // Every schema column is mapped, whether or not the input table has a column of that name.
        // The reader built next is what presents rows in the schema's shape.
        for (int i = 0; i < schema.Columns.Length; i++)
        {
            string colName = schema.Columns[i].ColumnName;
            bulkCopy.ColumnMappings.Add(colName, colName);
        }

        using DataTableMatchingSchemaReader reader = new DataTableMatchingSchemaReader(input, schema, mapDefaultValues);
        try
        {
            // The whole table is streamed through the reader in batches of 5000 rows under the
            // maximum timeout.
            await bulkCopy.WriteToServerAsync(reader, ct).ConfigureAwait(continueOnCapturedContext: false);
            // When RowsCopied reports 0, the input row count is returned instead, so a table of 7
            // rows yields 7 even if the server count is unavailable.
            return (bulkCopy.RowsCopied > 0) ? bulkCopy.RowsCopied : input.Rows.Count;
        }
        catch (Exception ex)
        {
            // Every failure passes through HandleSqlException before it is rethrown, so a failure
            // is always logged at Error first.
            throw HandleSqlException(schema, ex);
        }
    }

    /// <summary>
    /// Returns the exception for the caller to throw instead of throwing it itself, so callers can
    /// write "throw HandleSqlException(...)" and keep the catch block simple.
    /// </summary>
    private Exception HandleSqlException(TableSchemaMetadata schema, Exception ex)
    {
        // The log entry is written before any translation, so the original bcp message is recorded
        // even when a friendlier exception replaces it.
        LogFailedToInsertRecordIntoLiveServer(logger, ex);
        // Only the bcp "invalid column length" error is translated; every other exception is
        // returned unchanged so the caller rethrows it as is.
        if (!ex.Message.AsSpan().Contains("Received an invalid column length from the bcp client for colid".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            return ex;
        }

        try
        {
            // The first run of digits in the message is taken as the column id. The id is 1-based,
            // so colid 3 maps to schema.Columns[2]. This relies on the schema order matching the
            // bulk-copy column order, which holds because mappings were added in schema order.
            Match assignedColIdMatch = Regex.Match(ex.Message, "\\d+");
            // For example, "...for colid 3." gives 3, which maps to index 2. A message with no
            // digits, or a null schema, skips translation.
            if (assignedColIdMatch.Success && int.TryParse(assignedColIdMatch.Value, out int assignedColId) && schema != null)
            {
                int index = assignedColId - 1;
                // An id outside the schema range falls through and the original exception is
                // returned.
                if (index >= 0 && index < schema.Columns.Length)
                {
                    // ColumnSize is whatever the cached schema metadata reports for that column.
                    TableColumnMetadata col = schema.Columns[index];
                    LogColumnLengthExceeded(logger, col.ColumnName, col.ColumnSize);
                    // The original exception is kept as InnerException, so the raw server error
                    // stays available to callers.
                    return new InvalidOperationException($"Column: '{col.ColumnName}' contains data exceeding maximum database length of {col.ColumnSize}.", ex);
                }
            }
        }
        catch
        {
        }

        // Reached when the id cannot be parsed, is out of range, or the translation itself throws.
        // Any error inside translation is swallowed so it never hides the original failure.
        return ex;
    }

    /// <summary>
    /// Calls master.dbo.MergeStagingToDbo with AppName, TableName and BigId from the arguments.
    /// IsLiveServer is always sent as true.
    /// </summary>
    public async Task<int> MergeStagingRows(string appName, string tableName, string bigId)
    {
        using SqlConnection connection = CreateConnection();
        // The merge procedure runs with the longest command timeout, and its scalar result is
        // returned as the count.
        return await connection.ExecuteScalarAsync<int>("master.dbo.MergeStagingToDbo", new { AppName = appName, TableName = tableName, BigId = bigId, IsLiveServer = true }, null, TimeoutConstants.SQL_COMMAND_TIMEOUT_MAX, CommandType.StoredProcedure).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Builds one parameterised INSERT with SqlQueryBuilder, registering each property name with a
    /// null value. It then executes that statement with data as the parameter source, which Dapper
    /// treats as one execution per element.
    /// </summary>
    public int InsertBulk<T>(string tableName, IEnumerable<T> data)
    {
        // Any and First each start a new enumeration, and Execute enumerates again. A lazily
        // produced sequence is therefore run three times.
        if (data == null || !data.Any())
        {
            return 0;
        }

        // Only the first item's runtime type decides the columns, so every item is expected to
        // expose the same properties. A null first item makes the whole call return 0.
        T val = data.First();
        if (val == null)
        {
            return 0;
        }

        // Reflection runs on the runtime type of the first item. Properties that only other items'
        // types have are never inserted.
        PropertyInfo[] properties = val.GetType().GetProperties();
        using (SqlConnection connection = CreateConnection())
        {
            SqlQueryBuilder queryBuilder = new SqlQueryBuilder().Insert(tableName);
            foreach (PropertyInfo property in properties)
            {
                queryBuilder.Set(property.Name, null);
            }

            string sql = queryBuilder.Build();
            // Dapper runs the insert once per element of data, so the count is the sum over all
            // rows.
            return connection.Execute(sql, data);
        }
    }

    /// <summary>
    /// Copies the items with SqlBulkCopy under its default timeout and batch settings. It returns
    /// the number of rows in the built DataTable, not a count reported by the server.
    /// </summary>
    public int InsertBulkCopy<T>(string tableName, IEnumerable<T> data)
    {
        if (data == null || !data.Any())
        {
            return 0;
        }

        T val = data.First();
        if (val == null)
        {
            return 0;
        }

        // Column mappings come from the first item's runtime type, while ToDataTable uses the
        // declared type T; the two property sets are expected to agree.
        PropertyInfo[] properties = val.GetType().GetProperties();
        using (SqlConnection conn = CreateConnection())
        {
            // SqlBulkCopy does not open the connection itself, so the connection is opened
            // synchronously before the copy.
            conn.Open();
            using SqlBulkCopy bulkCopy = new SqlBulkCopy(conn)
            {
                DestinationTableName = tableName
            };
            foreach (PropertyInfo prop in properties)
            {
                bulkCopy.ColumnMappings.Add(prop.Name, prop.Name);
            }

            // ToDataTable enumerates data once more, after the Any and First calls above.
            DataTable dataTable = ToDataTable(data);
            bulkCopy.WriteToServer(dataTable);
            return dataTable.Rows.Count;
        }
    }

    /// <summary>
    /// Maps each column of the table to a destination column of the same name. The count returned
    /// is the local row count. No timeout is set, so SqlBulkCopy's default of 30 seconds applies.
    /// </summary>
    public int InsertBulkCopy(string tableName, DataTable table)
    {
        if (table == null || table.Rows.Count == 0)
        {
            return 0;
        }

        using SqlConnection conn = CreateConnection();
        conn.Open();
        using SqlBulkCopy bulkCopy = new SqlBulkCopy(conn)
        {
            DestinationTableName = tableName
        };
        foreach (DataColumn column in table.Columns)
        {
            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
        }

        bulkCopy.WriteToServer(table);
        return table.Rows.Count;
    }

    /// <summary>
    /// Writes every non-empty table in the set over one connection. It returns the summed local row
    /// counts, so tables of 3, 0 and 5 rows give 8.
    /// </summary>
    public int InsertBulkCopy(DataSet dataSet)
    {
        if (dataSet == null || dataSet.Tables.Count == 0)
        {
            return 0;
        }

        int totalRows = 0;
        using SqlConnection conn = CreateConnection();
        conn.Open();
        // All tables share one open connection; each table is written to the table with its own
        // name, and empty tables are skipped.
        foreach (DataTable table in dataSet.Tables)
        {
            if (table.Rows.Count == 0)
            {
                continue;
            }

            using SqlBulkCopy bulkCopy = new SqlBulkCopy(conn)
            {
                DestinationTableName = table.TableName
            };
            foreach (DataColumn column in table.Columns)
            {
                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
            }

            // If one table fails, the exception leaves the loop. Tables already written stay
            // written, because no transaction spans them.
            bulkCopy.WriteToServer(table);
            totalRows += table.Rows.Count;
        }

        return totalRows;
    }

    /// <summary>
    /// Builds a DataTable from the properties of the declared type T. If T is object or an
    /// interface, only the properties visible on that type become columns, whatever the runtime
    /// items carry.
    /// </summary>
    private DataTable ToDataTable<T>(IEnumerable<T> data)
    {
        DataTable table = new DataTable();
        PropertyInfo[] properties = typeof(T).GetProperties();
        foreach (PropertyInfo prop in properties)
        {
            // DataTable columns cannot be Nullable<T>, so the underlying type is used and nulls
            // are stored as DBNull.
            table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
        }

        // Rows follow the order of data. A null item makes GetValue throw, since these are
        // instance properties.
        foreach (T item in data)
        {
            DataRow row = table.NewRow();
            foreach (PropertyInfo prop in properties)
            {
                // A null int? property goes into an int column as DBNull.
                row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
            }

            table.Rows.Add(row);
        }

        return table;
    }

    /// <summary>
    /// Same statement shape as the text InsertRecords overload, but synchronous. A collection
    /// passed as data runs the insert once per element.
    /// </summary>
    [Obsolete("Use the new SqlQueryBuilder methods instead for more flexibility.")]
    public int PutData(string tableName, string columns, string values, object data)
    {
        using SqlConnection connection = CreateConnection();
        string sql = "INSERT INTO " + tableName + " \n(" + columns + ") VALUES\n(" + values + ")";
        return connection.Execute(sql, data);
    }

    /// <summary>
    /// BuildQuery supplies the SQL text and specs.Parameters supplies the values. ToArray
    /// materialises the rows before the connection is disposed.
    /// </summary>
    public async Task<T[]> GetDataAsync<T>(IDatabaseQuerySpecification specs)
    {
        string sql = specs.BuildQuery();
        using SqlConnection connection = CreateConnection();
        return (await connection.QueryAsync<T>(sql, specs.Parameters).ConfigureAwait(continueOnCapturedContext: false)).ToArray();
    }

    /// <summary>
    /// Runs a stored procedure and maps each row to T by column name.
    /// </summary>
    public async Task<T[]> GetDataAsync<T>(string procedure, object parameters = null)
    {
        using SqlConnection connection = CreateConnection();
        return (await connection.QueryAsync<T>(procedure, parameters, null, null, CommandType.StoredProcedure).ConfigureAwait(continueOnCapturedContext: false)).ToArray();
    }

    /// <summary>
    /// Returns the first column of the first row converted to T, as text SQL from the
    /// specification.
    /// </summary>
    public async Task<T> GetSingleValue<T>(IDatabaseQuerySpecification specs)
    {
        string sql = specs.BuildQuery();
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteScalarAsync<T>(sql, specs.Parameters, null, null, CommandType.Text).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// commandType lets the same method run text or a stored procedure. The rows are copied to an
    /// array before disposal.
    /// </summary>
    public async Task<T[]> QueryAsync<T>(string query, object parameters = null, CommandType commandType = CommandType.Text)
    {
        using SqlConnection connection = CreateConnection();
        return (await connection.QueryAsync<T>(query, parameters, null, null, commandType).ConfigureAwait(continueOnCapturedContext: false)).ToArray();
    }

    /// <summary>
    /// Returns the affected-row count reported for the whole command.
    /// </summary>
    public async Task<int> ExecuteAsync(string query, object parameters = null, CommandType commandType = CommandType.Text)
    {
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteAsync(query, parameters, null, null, commandType).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Returns the first column of the first row converted to T.
    /// </summary>
    public async Task<T> ExecuteScalarAsync<T>(string query, object parameters = null, CommandType commandType = CommandType.Text)
    {
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteScalarAsync<T>(query, parameters, null, null, commandType).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// commandType defaults to Text, so the query runs as a procedure only when StoredProcedure is
    /// passed. The string-valued pairs go to the GetDataTable extension under the standard timeout
    /// constant.
    /// </summary>
    public DataTable GetDataTableUsingSP(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text)
    {
        using SqlConnection conn = CreateConnection();
        conn.Open();
        // The connection is opened first because the extension receives an open connection.
        return conn.GetDataTable(query, parameters, commandType, TimeoutConstants.SQL_COMMAND_TIMEOUT);
    }

    /// <summary>
    /// The async twin of GetDataTableUsingSP. The token covers both opening and the query.
    /// </summary>
    public async Task<DataTable> GetDataTableUsingSPAsync(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text, CancellationToken ct = default(CancellationToken))
    {
        using SqlConnection connection = CreateConnection();
        await connection.OpenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        return await connection.GetDataTableAsync(query, parameters, commandType, TimeoutConstants.SQL_COMMAND_TIMEOUT, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Splices the column list and predicate into a SELECT. With the defaults "*" and "1=1", every
    /// row and every column of the table is returned.
    /// </summary>
    public DataTable GetDataTable(string tableName, string columns = "*", string predicate = "1=1")
    {
        using SqlConnection connection = CreateConnection();
        connection.Open();
        string selectQuery = "SELECT " + columns + "\nFROM " + tableName + "\nWHERE " + predicate;
        return connection.GetDataTable(selectQuery, CommandType.Text, TimeoutConstants.SQL_COMMAND_TIMEOUT);
    }

    /// <summary>
    /// The async twin of GetDataTable with the same defaults. The token covers both opening and
    /// reading.
    /// </summary>
    public async Task<DataTable> GetDataTableAsync(string tableName, string columns = "*", string predicate = "1=1", CancellationToken ct = default(CancellationToken))
    {
        using SqlConnection connection = CreateConnection();
        await connection.OpenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        string selectQuery = "SELECT " + columns + "\nFROM " + tableName + "\nWHERE " + predicate;
        return await connection.GetDataTableAsync(selectQuery, CommandType.Text, TimeoutConstants.SQL_COMMAND_TIMEOUT, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Fills a DataSet, so a query or procedure that returns several result sets yields one table
    /// per set.
    /// </summary>
    public DataSet GetDataSetUsingSP(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text)
    {
        using SqlConnection conn = CreateConnection();
        conn.Open();
        return conn.GetDataSet(query, parameters, commandType, TimeoutConstants.SQL_COMMAND_TIMEOUT);
    }

    /// <summary>
    /// The async twin of GetDataSetUsingSP.
    /// </summary>
    public async Task<DataSet> GetDataSetUsingSPAsync(string query, IEnumerable<KeyValuePair<string, string>> parameters, CommandType commandType = CommandType.Text, CancellationToken ct = default(CancellationToken))
    {
        using SqlConnection connection = CreateConnection();
        await connection.OpenAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        return await connection.GetDataSetAsync(query, parameters, commandType, TimeoutConstants.SQL_COMMAND_TIMEOUT, ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Maps the first row to T, or returns default(T) when the procedure returns no rows.
    /// </summary>
    public T GetSingleData<T>(string procedureName, object parameter)
    {
        using SqlConnection connection = CreateConnection();
        return connection.QueryFirstOrDefault<T>(procedureName, parameter, null, null, CommandType.StoredProcedure);
    }

    /// <summary>
    /// With buffered set to true, all rows are read into a list before the using block disposes the
    /// connection. The returned sequence therefore stays readable afterwards.
    /// </summary>
    public IEnumerable<T> GetData<T>(string procedureName, object parameter)
    {
        using SqlConnection connection = CreateConnection();
        return connection.Query<T>(procedureName, parameter, null, buffered: true, null, CommandType.StoredProcedure);
    }

    /// <summary>
    /// Maps the first row of the specification's query, or returns default(T) when it is empty.
    /// </summary>
    public T GetSingleData<T>(IDatabaseQuerySpecification specs)
    {
        using SqlConnection connection = CreateConnection();
        string sql = specs.BuildQuery();
        return connection.QueryFirstOrDefault<T>(sql, specs.Parameters);
    }

    /// <summary>
    /// Buffered for the same reason as the procedure overload: the connection is gone once the
    /// method returns.
    /// </summary>
    public IEnumerable<T> GetData<T>(IDatabaseQuerySpecification specs)
    {
        using SqlConnection connection = CreateConnection();
        string sql = specs.BuildQuery();
        return connection.Query<T>(sql, specs.Parameters, null, buffered: true);
    }

    /// <summary>
    /// Fixes TSearch to SearchCriteria and forwards to the generic version.
    /// </summary>
    public PagedData<T> GetPagedData<T>(IDatabaseQuerySpecification<SearchCriteria> specs)
    {
        return GetPagedData<T, SearchCriteria>(specs);
    }

    /// <summary>
    /// Fixes TSearch to AppSearchCriteria, which satisfies the SearchCriteria constraint, and
    /// forwards.
    /// </summary>
    public PagedData<T> GetPagedData<T>(IDatabaseQuerySpecification<AppSearchCriteria> specs)
    {
        return GetPagedData<T, AppSearchCriteria>(specs);
    }

    public PagedData<T> GetPagedData<T, TSearch>(IDatabaseQuerySpecification<TSearch> specs) where TSearch : SearchCriteria
    {
        using SqlConnection connection = CreateConnection();
        // TotalRows is an output parameter the paged query must assign; its value can only be read
        // after the query has fully run, which ToArray ensures.
        DynamicParameters queryParameters = new DynamicParameters(specs.Parameters);
        queryParameters.Add("TotalRows", null, DbType.Int32, ParameterDirection.Output);
        connection.Open();
        string sql = specs.BuildQueryForPagedData();
        T[] result = connection.Query<T>(sql, queryParameters).ToArray();
        // Dapper stores output parameters under the name with the "@" prefix, so the read uses
        // "@TotalRows".
        int totalRows = queryParameters.Get<int>("@TotalRows");
        // PageSize and Offset come from the specification's parameters, not from the rows
        // returned. A last page of 3 rows with PageSize 10 still reports 10.
        return new PagedData<T>(result, specs.Parameters.PageSize, specs.Parameters.Offset, totalRows);
    }

    /// <summary>
    /// Returns an empty DataTable named after the table, holding only its column layout. Fill opens
    /// and closes the connection itself. For example, compareColumns ["Id", "Name"] runs "SELECT
    /// TOP 0 [Id], [Name] FROM tableName".
    /// </summary>
    public DataTable GetSchema(string tableName, string[] compareColumns = null)
    {
        using SqlConnection conn = CreateConnection();
        // Column names are bracketed; TOP 0 returns only the column layout, with no rows.
        string selectedColumns = ((compareColumns != null && compareColumns.Any()) ? string.Join(", ", compareColumns.Select((string c) => "[" + c + "]")) : "*");
        using SqlCommand cmd = new SqlCommand("SELECT TOP 0 " + selectedColumns + " FROM " + tableName, conn);
        using SqlDataAdapter adapter = new SqlDataAdapter(cmd);
        DataTable schema = new DataTable(tableName);
        adapter.Fill(schema);
        return schema;
    }

    /// <summary>
    /// A null or empty dictionary returns an empty DataSet without connecting. Otherwise each entry
    /// adds one layout-only table to the set.
    /// </summary>
    public DataSet GetSchema(IDictionary<string, string[]> tablesColumns)
    {
        DataSet dataSet = new DataSet();
        if (tablesColumns == null || !tablesColumns.Any())
        {
            return dataSet;
        }

        using SqlConnection conn = CreateConnection();
        // One connection object is reused and each Fill opens and closes it. Table names must
        // differ, because a DataSet rejects two tables with the same name.
        foreach (KeyValuePair<string, string[]> item in tablesColumns)
        {
            string tableName = item.Key;
            string[] compareColumns = item.Value;
            string selectedColumns = ((compareColumns != null && compareColumns.Any()) ? string.Join(", ", compareColumns.Select((string c) => "[" + c + "]")) : "*");
            using SqlCommand cmd = new SqlCommand("SELECT TOP 0 " + selectedColumns + " FROM " + tableName, conn);
            using SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataTable schema = new DataTable(tableName);
            adapter.Fill(schema);
            dataSet.Tables.Add(schema);
        }

        return dataSet;
    }

    /// <summary>
    /// Runs a stored procedure and returns the first column of the first row as T.
    /// </summary>
    public T ExecuteScalar<T>(string procedureName, object parameters)
    {
        using SqlConnection connection = CreateConnection();
        return connection.ExecuteScalar<T>(procedureName, parameters, null, null, CommandType.StoredProcedure);
    }

    /// <summary>
    /// Atomically claims up to batchSize queue rows and returns them as T. The rows returned carry
    /// the requested columns plus RetryCount. Status and UpdatedAt are not included.
    /// </summary>
    public IEnumerable<T> DequeueBatch<T>(string tableName, int batchSize, IEnumerable<string> columns)
    {
        // SELECT TOP with UPDLOCK and READPAST lets several workers claim disjoint batches at
        // once: rows locked by another worker are skipped rather than waited on. The UPDATE
        // through the CTE marks them Processing in the same statement, and OUTPUT returns the
        // claimed rows. Failed rows are retried only while RetryCount is below 3 and at least five
        // minutes after their last update. The table must have RetryCount, Status, UpdatedAt and
        // CreatedAt columns.
        string sql = "\n        WITH CTE AS (\n            SELECT TOP (@BatchSize) {Columns}, RetryCount, Status, UpdatedAt\n            FROM {TableName} WITH (UPDLOCK, READPAST)\n            WHERE [Status] = 'Pending'\n               OR ([Status] = 'Failed' AND RetryCount < 3 AND UpdatedAt < DATEADD(minute, -5, SYSUTCDATETIME()))\n            ORDER BY CreatedAt ASC\n        )\n        UPDATE CTE\n        SET [Status] = 'Processing', UpdatedAt = SYSUTCDATETIME()\n        OUTPUT \n            {InsertedColumns}, inserted.RetryCount;".Replace("{TableName}", tableName).Replace("{Columns}", string.Join(",", columns)).Replace("{InsertedColumns}", string.Join(",", columns.Select((string x) => "inserted." + x)));
        using SqlConnection connection = CreateConnection();
        // For columns ["Id", "Payload"], the SELECT list becomes "Id,Payload" and the OUTPUT list
        // becomes "inserted.Id,inserted.Payload". Dapper buffers by default, so the claimed rows
        // are read before disposal.
        return connection.Query<T>(sql, new
        {
            BatchSize = batchSize
        });
    }

    /// <summary>
    /// The async form of DequeueBatch. QueryAsync also buffers, so the result is complete before
    /// the connection is disposed.
    /// </summary>
    public async Task<IEnumerable<T>> DequeueBatchAsync<T>(string tableName, int batchSize, IEnumerable<string> columns)
    {
        // Same claim query as DequeueBatch; see there for the locking and retry rules.
        string sql = "\n        WITH CTE AS (\n            SELECT TOP (@BatchSize) {Columns}, RetryCount, Status, UpdatedAt\n            FROM {TableName} WITH (UPDLOCK, READPAST)\n            WHERE [Status] = 'Pending'\n               OR ([Status] = 'Failed' AND RetryCount < 3 AND UpdatedAt < DATEADD(minute, -5, SYSUTCDATETIME()))\n            ORDER BY CreatedAt ASC\n        )\n        UPDATE CTE\n        SET [Status] = 'Processing', UpdatedAt = SYSUTCDATETIME()\n        OUTPUT \n            {InsertedColumns}, inserted.RetryCount;".Replace("{TableName}", tableName).Replace("{Columns}", string.Join(",", columns)).Replace("{InsertedColumns}", string.Join(",", columns.Select((string x) => "inserted." + x)));
        using SqlConnection connection = CreateConnection();
        return await connection.QueryAsync<T>(sql, new
        {
            BatchSize = batchSize
        });
    }

    /// <summary>
    /// Runs a stored procedure and returns its affected-row count.
    /// </summary>
    public async Task<int> Update(string procedureName, object parameters = null)
    {
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteAsync(procedureName, parameters, null, null, CommandType.StoredProcedure).ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<int> Update(string tableName, object parameter, string[] columns, string[] values, string[] identityColumns)
    {
        string sql = "UPDATE " + tableName + " \nSET " + string.Join(", ", GetColumnAssignments(columns, values, identityColumns, ignoreIdentityColumns: true)) + " \nWHERE " + string.Join(" AND ", GetColumnAssignments(columns, values, identityColumns, ignoreIdentityColumns: false, identityColumnsOnly: true));
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteAsync(sql, parameter).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// The INSERT uses all columns, identity ones included, with values paired by index. XACT_ABORT
    /// ON rolls back the whole transaction on any runtime error. The count covers whichever
    /// statement ran, so one matched row or one new row both give 1.
    /// </summary>
    public async Task<int> UpdateOrInsert(string tableName, object parameter, string[] columns, string[] values, string[] identityColumns)
    {
        // Inside the transaction, UPDLOCK with SERIALIZABLE holds a range lock on the key from the
        // UPDATE until the INSERT, so two callers cannot both find no row and both insert.
        // @@ROWCOUNT must be read immediately after the UPDATE, before any other statement resets it.
        string sql = "SET XACT_ABORT ON;\nBEGIN TRAN;\nUPDATE " + tableName + " WITH (UPDLOCK, SERIALIZABLE) \n    SET " + string.Join(", ", GetColumnAssignments(columns, values, identityColumns, ignoreIdentityColumns: true)) + " \n    WHERE " + string.Join(" AND ", GetColumnAssignments(columns, values, identityColumns, ignoreIdentityColumns: false, identityColumnsOnly: true)) + "\n;\nIF @@ROWCOUNT = 0\nBEGIN\n  INSERT " + tableName + " (" + string.Join(", ", columns) + ") VALUES\n  (" + string.Join(", ", values) + ")\nEND\nCOMMIT TRAN;";
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteAsync(sql, parameter).ConfigureAwait(continueOnCapturedContext: false);
    }

    private static IEnumerable<string> GetColumnAssignments(string[] columns, string[] values, string[] identityColumns, bool ignoreIdentityColumns, bool identityColumnsOnly = false)
    {
        // Brackets are trimmed on both sides so "[Id]" and "Id" match, and the comparison ignores
        // case.
        HashSet<string> identityColumnsHashSet = new HashSet<string>(identityColumns.Select((string x) => x.Trim(new char[2] { '[', ']' })), StringComparer.OrdinalIgnoreCase);
        // This is an iterator, so the loop runs only when string.Join enumerates it, once for the
        // SET list and once for the WHERE list.
        for (int i = 0; i < columns.Length; i++)
        {
            string col = columns[i];
            bool isIdentity = identityColumnsHashSet.Contains(col.Trim(new char[2] { '[', ']' }));
            // With ignoreIdentityColumns the key columns are left out of the SET list; with
            // identityColumnsOnly only they are kept, forming the WHERE list. columns and values
            // are paired by index, so values must be at least as long as columns.
            if (!(ignoreIdentityColumns && isIdentity) && (!identityColumnsOnly || isIdentity))
            {
                // The column is written exactly as given, brackets included, followed by its
                // paired value expression.
                yield return col + "=" + values[i];
            }
        }
    }

    /// <summary>
    /// The synchronous procedure call, returning the affected-row count.
    /// </summary>
    public int ExecuteProcedure(string procedureName, object parameter)
    {
        using SqlConnection connection = CreateConnection();
        return connection.Execute(procedureName, parameter, null, null, CommandType.StoredProcedure);
    }

    [Obsolete("Use the new SqlQueryBuilder methods instead for more flexibility.")]
    public int Update(string tableName, string[] setColumns, string[] setValues, string predicate, object parameters = null)
    {
        using SqlConnection connection = CreateConnection();
        // setColumns and setValues are paired by index. For example, ["A", "B"] with ["@A", "1"]
        // gives "A=@A,B=1".
        string fieldExpressions = string.Join(",", setColumns.Select((string x, int i) => x + "=" + setValues[i]));
        string sql = "UPDATE " + tableName + "\nSET " + fieldExpressions + "\nWHERE " + predicate;
        return connection.Execute(sql, parameters);
    }

    /// <summary>
    /// SqlQueryBuilder.Upsert builds the statement from the same parameters object that is then
    /// bound. A null object is rejected before any connection is made.
    /// </summary>
    public int UpdateOrInsert(string tableName, object parameters, IEnumerable<string> matchColumns, IEnumerable<string> updateColumns = null)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException("parameters");
        }

        using SqlConnection connection = CreateConnection();
        string sql = new SqlQueryBuilder().Upsert(tableName, parameters, matchColumns, updateColumns).Build();
        return connection.Execute(sql, parameters);
    }

    public async Task<int> DeleteRecords(string tableName, string bigId)
    {
        using SqlConnection connection = CreateConnection();
        // The stored BigID is lowercased before comparing, so bigId must be passed in lowercase to
        // match.
        return await connection.ExecuteAsync("DELETE FROM " + tableName + " \nWHERE LOWER(BigID)=@BigId", new
        {
            BigId = bigId
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// The predicate is inserted after WHERE as given, and parameter supplies the values for its
    /// placeholders.
    /// </summary>
    public async Task<int> DeleteRecords(string tableName, string predicate, object parameter)
    {
        using SqlConnection connection = CreateConnection();
        return await connection.ExecuteAsync("DELETE FROM " + tableName + " \nWHERE " + predicate, parameter).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// The default predicate "1=0" matches nothing, so a call without a predicate deletes no rows.
    /// </summary>
    [Obsolete("Use the new SqlQueryBuilder methods instead for more flexibility.")]
    public int Delete(string tableName, string predicate = "1=0", object parameters = null)
    {
        using SqlConnection connection = CreateConnection();
        string sql = "DELETE FROM " + tableName + " WHERE " + predicate;
        return connection.Execute(sql, parameters);
    }

    /// <summary>
    /// CREATE SCHEMA has to be the only statement in its batch, so it runs inside EXEC while the
    /// existence check stays in the outer batch.
    /// </summary>
    public async Task CreateStagingTable()
    {
        using SqlConnection conn = CreateConnection();
        // Creating the schema is skipped when it already exists, so repeated calls are harmless.
        await conn.ExecuteAsync("IF NOT EXISTS (SELECT 1 FROM sys.schemas WHERE name = 'staging') EXEC('CREATE SCHEMA staging')").ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Dapper buffers by default, so every row is read before the connection is disposed.
    /// </summary>
    public IEnumerable<T> Query<T>(SqlQueryBuilder builder)
    {
        using SqlConnection connection = CreateConnection();
        string sql = builder.Build();
        return connection.Query<T>(sql, builder.Parameters);
    }

    /// <summary>
    /// Returns the first mapped row, or default(T) when the query yields none.
    /// </summary>
    public T QueryFirstOrDefault<T>(SqlQueryBuilder builder)
    {
        using SqlConnection connection = CreateConnection();
        string sql = builder.Build();
        return connection.QueryFirstOrDefault<T>(sql, builder.Parameters);
    }

    /// <summary>
    /// Executes the built statement with the builder's parameters and returns the affected-row
    /// count.
    /// </summary>
    public int Execute(SqlQueryBuilder builder)
    {
        using SqlConnection connection = CreateConnection();
        string sql = builder.Build();
        return connection.Execute(sql, builder.Parameters);
    }

    /// <summary>
    /// Passing data as the parameter source makes Dapper run the built statement once per element
    /// and return the summed count.
    /// </summary>
    public int ExecuteBulk<T>(SqlQueryBuilder builder, IEnumerable<T> data)
    {
        using SqlConnection connection = CreateConnection();
        string sql = builder.Build();
        return connection.Execute(sql, data);
    }

    /// <summary>
    /// Returns the first column of the first row converted to T.
    /// </summary>
    public T ExecuteScalar<T>(SqlQueryBuilder builder)
    {
        using SqlConnection connection = CreateConnection();
        string sql = builder.Build();
        return connection.ExecuteScalar<T>(sql, builder.Parameters);
    }

    /// <summary>
    /// Single throws unless the count statement yields exactly one row.
    /// </summary>
    public PagedData<T> GetPagedData<T>(SqlQueryBuilder builder)
    {
        using SqlConnection connection = CreateConnection();
        string countSql = builder.BuildCount();
        string itemsSql = builder.Build();
        // Both statements run in one round trip; the count is read first, so the order of the
        // reads must match the order of the statements.
        string multiQuery = countSql + "; " + itemsSql + ";";
        SqlMapper.GridReader grid = connection.QueryMultiple(multiQuery, builder.Parameters);
        try
        {
            int total = grid.Read<int>().Single();
            T[] items = grid.Read<T>().ToArray();
            return new PagedData<T>(items, builder.PageSize, builder.Offset, total);
        }
        finally
        {
            // The grid reader holds the open reader on the connection and is disposed before the
            // connection itself.
            grid?.Dispose();
        }
    }

    /// <summary>
    /// Checking IsEnabled first means no log entry is built when Debug is off.
    /// </summary>
    public static void LogWriteToTable(ILogger logger, string table)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Writing to {Table}", table);
        }
    }

    /// <summary>
    /// Logs the full exception at Error. It is called for every bulk-write failure before any
    /// translation.
    /// </summary>
    private static void LogFailedToInsertRecordIntoLiveServer(ILogger logger, Exception ex)
    {
        if (logger.IsEnabled(LogLevel.Error))
        {
            logger.LogError(ex, "Failed to InsertRecordIntoLiveServer");
        }
    }

    /// <summary>
    /// Logs the column name and its size limit at Error when a bcp column-length error has been
    /// traced to a schema column.
    /// </summary>
    private static void LogColumnLengthExceeded(ILogger logger, object column, object length)
    {
        if (logger.IsEnabled(LogLevel.Error))
        {
            logger.LogError("Column: {Column} contains data with a length greater than: {Length}", column, length);
        }
    }
}
